using System;

namespace OBRIVIA.Environment
{
    [Serializable]
    public class LessFile
    {
        public string FileName; // Name of the actual file(.less) Part of the solution.
        public string CssId;
        public string SkinId;
        /// <summary>
        /// When true, the file is loaded through the CSS bundle.
        /// </summary>
        public bool InBundle; // The file is loaded using css bundle
    }
}
