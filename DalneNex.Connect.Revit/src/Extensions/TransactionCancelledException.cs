/*
 * Exception used to cancel GroupTransaction.MakeTransaction, which rolls the group back and does
 * not rethrow it.
 */
using System;

namespace DalneNex.Connect.Revit.Extensions
{
	public class TransactionCancelledException : Exception
	{
	}
}
