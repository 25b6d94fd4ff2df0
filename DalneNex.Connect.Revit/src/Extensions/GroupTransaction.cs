/*
 * Runs an action inside a Revit transaction group. On success the group's inner transactions are
 * assimilated into one undo step; on any exception everything is rolled back.
 */
using System;
using Autodesk.Revit.DB;

namespace DalneNex.Connect.Revit.Extensions
{
	public static class GroupTransaction
	{
		public static void MakeTransaction(Document document, string name, Action action)
		{
			using (var transaction = new TransactionGroup(document, name))
			{
				transaction.Start();
				try
				{
					action();
				}
				catch (TransactionCancelledException)
				{
					transaction.RollBack();
					// A cancel is swallowed here, so the caller returns normally with nothing
					// kept; any other exception is rethrown after the rollback.
					return;
				}
				catch
				{
					transaction.RollBack();
					throw;
				}
				transaction.Assimilate();
			}
		}
	}
}
