// Stand-in for Revit's Autodesk.Revit.UI.TaskDialog: the host's message dialog, written to the
// console; with no user to press a button it answers its default result.
using System;

namespace Autodesk.Revit.UI
{
    [Flags]
    public enum TaskDialogCommonButtons
    {
        None = 0,
        Close = 1
    }

    public enum TaskDialogResult
    {
        None,
        Close
    }

    public static class TaskDialog
    {
        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons, TaskDialogResult defaultButton)
        {
            Console.WriteLine($"[{title}] {mainInstruction}");
            return defaultButton;
        }
    }
}
