/*
 * SkinVariables is a string-keyed dictionary of LessVariable entries, using the default
 * case-sensitive key comparison. Each entry holds a variable's name, value and type as nullable
 * strings.
 */
using System;
using System.Collections.Generic;

namespace OBRIVIA.elvavelEnvironment
{
    public class SkinVariables : Dictionary<string, LessVariable>
    {
    }

    [Serializable]
    public class LessVariable
    {
        public string? VarValue { get; set; }
        public string? VarName { get; set; }
        public string? VarType { get; set; }
    }
}
