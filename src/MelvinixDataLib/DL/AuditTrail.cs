/*
 * Writes audit trail rows (table AuditTrail, entity AuditTrailTA); Inventories.GetItemAuditTrail
 * reads them back by ObjectID. The enums name what was done, to what, and in which part of the
 * application; their member names are stored as text.
 */
using System;
using System.Data.SqlClient;

namespace MelvinixDataLib
{
    public class AuditTrail
    {
        public enum FunctionType { INVENTORY, Inventory }

        public enum ActionType { Update, Change_Stock, Change_Warehouse, ChangeAliasWarehouse, RemoveAliasFromWarehouse }

        public enum ObjectType { ALIAS, Alias, Stock }

        /// <summary>
        /// Inserts one row at once. Pass externalConn to write on the caller's connection.
        /// </summary>
        public void Log(DateTime DateAndTime, string UserName, FunctionType Function, ActionType Action, string ObjectID,
            ObjectType Object, string ObjectName, string OldValue, string NewValue, string Reason, SqlConnection externalConn = null)
        {
            using (var db = externalConn != null ? new MelvinixDataContext(externalConn) : new MelvinixDataContext())
            {
                db.AuditTrailTAs.InsertOnSubmit(new AuditTrailTA
                {
                    DateAndTime = DateAndTime,
                    UserName = UserName,
                    FunctionType = Function.ToString(),
                    ActionType = Action.ToString(),
                    ObjectID = ObjectID,
                    ObjectType = Object.ToString(),
                    ObjectName = ObjectName,
                    OldValue = OldValue,
                    NewValue = NewValue,
                    Reason = Reason
                });
                db.SubmitChanges();
            }
        }
    }
}
