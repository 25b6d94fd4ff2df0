// Stand-in for MagiCAD's Revit helper library (Progman.RevitCommonUtils): the outcome of an
// operation, with a message for each object that went wrong.
using System.Collections.Generic;

namespace Progman.RevitCommonUtils
{
    public class COperationResult : List<COperationResultMessage>
    {
        public enum ResultType
        {
            Succeeded,
            Failed
        }

        public ResultType result = ResultType.Succeeded;

        internal COperationResult Fail(string objectId, string description)
        {
            result = ResultType.Failed;
            Add(new COperationResultMessage { objectId = objectId, description = description });
            return this;
        }
    }

    public class COperationResultMessage
    {
        public string objectId;
        public string description;
    }
}
