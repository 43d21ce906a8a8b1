/*
 * Checks that PredicateBuilder's True and False seeds, chained with And and Or, build expressions
 * that filter an in-memory queryable.
 */
using System.Linq;
using MiraLin;
using Xunit;

namespace MiraLin.Tests
{
    public class PredicateBuilderTests
    {
        class Item { public string Group; public string Type; public bool WebActive; }

        [Fact]
        public void AndOrChainsFilterAList()
        {
            var items = new[]
            {
                new Item { Group = "TOOLS", Type = "A", WebActive = false },
                new Item { Group = "TOOLS", Type = "B", WebActive = true },
                new Item { Group = "PARTS", Type = "A", WebActive = false },
            }.AsQueryable();

            // True seeds the And chain, so only the TOOLS item that is not web-active passes.
            // False seeds Or, so any item matching one branch passes, in source order.
            var and = PredicateBuilder.True<Item>().And(i => i.Group == "TOOLS").And(i => i.WebActive == false);
            Assert.Same(items.ElementAt(0), items.Where(and).Single());

            var or = PredicateBuilder.False<Item>().Or(i => i.Type == "B").Or(i => i.Group == "PARTS");
            Assert.Equal(new[] { "B", "A" }, items.Where(or).Select(i => i.Type).ToArray());

            Assert.Empty(items.Where(PredicateBuilder.False<Item>()));
            Assert.Equal(3, items.Count(PredicateBuilder.True<Item>()));
        }
    }
}
