/*
 * Extension methods that run a delegate inside a Revit transaction: start, run, then commit. If
 * the delegate throws, the transaction is rolled back and the exception rethrown. The Action
 * overload reuses the generic one and returns null.
 */
using System;
using Autodesk.Revit.DB;

namespace DalneNex.Connect.Revit.Extensions
{
	public static class TransactionExtensions
	{
		public static T Do<T>(this Transaction transaction, Func<T> func)
		{
			transaction.Start();

			T returnValue;

			try
			{
				returnValue = func();
			}
			catch (Exception)
			{
				transaction.RollBack();
				throw;
			}

			transaction.Commit();

			return returnValue;
		}

		public static void Do(this Transaction transaction, Action action)
		{
			transaction.Do<object>(() =>
			{
				action();
				return null;
			});
		}
	}
}
