namespace LannoVex.TL
{
    /// <summary>
    /// Kinds of SQLite.CurrentObj entries handed to a script run (UiScriptAction sets the same
    /// numbers as literals).
    /// </summary>
    internal static class ObjType
    {
        /// <summary>A table by id; CurrentUsing says whether page (0), selected record (1) or source (2) table.</summary>
        public const int CuSTbl = 0;

        /// <summary>A named value injected into the script as a local.</summary>
        public const int ObjectOnCache = 1;

        /// <summary>The caller's runtime object (the app model), named "runtimeObj".</summary>
        public const int RuntimeObjOnCache = 200;

        /// <summary>A bool: run the script in a fresh engine and collect garbage afterwards.</summary>
        public const int ScriptIsALongTimeScriptValue = 1000;
    }
}
