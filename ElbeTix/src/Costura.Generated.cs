/* This file is auto generated */

internal class ProcessedByFody {
    /// <summary>
    /// Versions of the Fody and Costura tools that processed this assembly.
    /// </summary>
    internal const string FodyVersion = "2.0.0";
    internal const string Costura = "1.6.2.0";
}
