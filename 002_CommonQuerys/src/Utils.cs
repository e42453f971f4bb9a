using System.Collections.Generic;

namespace Common.Utils
{
    public static class Listas
    {
        /// <summary>
        /// The SAT's generic RFCs: the general public in Mexico and foreign customers.
        /// </summary>
        public static List<string> rfcGenericos()
        {
            return new List<string> { "XAXX010101000", "XEXX010101000" };
        }
    }
}
