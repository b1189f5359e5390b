/*
 * Adds HandleErrorAttribute to the global MVC filter collection, so unhandled action exceptions go
 * through its error-view handling.
 */
using System.Web;
using System.Web.Mvc;

namespace Calmebex
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
