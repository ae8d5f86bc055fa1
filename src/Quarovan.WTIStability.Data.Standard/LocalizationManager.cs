using System;
using System.Resources;

namespace Quarovan.WTIStability.Data.Standard
{
    /// <summary>
    /// Gives the texts shown to users, from the resources embedded beside this class.
    /// </summary>
    public static class LocalizationManager
    {
        private static readonly ResourceManager resources = new ResourceManager(typeof(LocalizationManager));

        /// <summary>
        /// Returns the text stored under "&lt;type name&gt;_&lt;id&gt;", or the id itself when there is none.
        /// </summary>
        public static string GetTranslatedText(Type type, string id)
        {
            return resources.GetString(type.Name + "_" + id) ?? id;
        }
    }
}
