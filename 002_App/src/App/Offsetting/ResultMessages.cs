/*
 * Holds one shared message read from StringResources.
 */
using pa;

namespace App.Offsetting
{
    public static class ResultMessages
    {
        /// <summary>
        /// Set once, when the class is first used, and assignable afterward.
        /// </summary>
        public static string Message = StringResources.GetText28();
    }
}
