/*
 * Declares a display channel named "Workspace" that is active whenever the request carries a "wp"
 * value, including an empty one.
 */
using EPiServer.Web;
using System.Web;

namespace Garveno.Translate
{
    public class WorkspaceChannel : DisplayChannel
    {
        public override string ChannelName
        {
            get
            {
                return "Workspace";
            }
        }

        public override bool IsActive(HttpContextBase context)
        {
            // HttpRequestBase's indexer searches query string, form, cookies and server variables,
            // so "wp" in any of them activates the channel.
            return context.Request["wp"] != null;
        }
    }
}
