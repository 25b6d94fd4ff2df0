// Stand-in for Revit's Autodesk.Revit.Attributes: the attribute that tells the host how an add-in's
// class handles transactions.
using System;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual
    }

    /// <summary>
    /// Marks an external application or command; with Manual the class opens its own transactions.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }

        public TransactionMode Mode { get; }
    }
}
