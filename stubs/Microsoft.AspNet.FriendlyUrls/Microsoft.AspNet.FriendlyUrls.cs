// Stand-in for Microsoft.AspNet.FriendlyUrls, which no package registry serves: EnableFriendlyUrls() serves an
// extensionless URL (/About, /Account/Login) by the .aspx page of the same name, where that page exists.
using System.IO;
using System.Web;
using System.Web.Routing;

namespace Microsoft.AspNet.FriendlyUrls
{
    public static class RouteCollectionExtensions
    {
        public static void EnableFriendlyUrls(this RouteCollection routes)
        {
            routes.Add(new FriendlyUrlRoute());
        }

        class FriendlyUrlRoute : RouteBase
        {
            public override RouteData GetRouteData(HttpContextBase httpContext)
            {
                string path = httpContext.Request.AppRelativeCurrentExecutionFilePath.TrimEnd('/');
                if (path.Length <= 2 || Path.HasExtension(path) || !File.Exists(httpContext.Server.MapPath(path + ".aspx")))
                    return null;
                return new RouteData(this, new PageRouteHandler(path + ".aspx", false));
            }

            public override VirtualPathData GetVirtualPath(RequestContext requestContext, RouteValueDictionary values)
            {
                return null;
            }
        }
    }
}
