/*
 * Subclasses MelvinixDataContext, adding no members of its own.
 */
using MelvinixDataLib;

namespace FeroxDataLib
{
    public class FeroxDataContext : MelvinixDataContext
    {
    }
}
