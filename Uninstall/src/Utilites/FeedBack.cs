using System.Collections.Generic;
using System.Text;
using Uninstall.Model.HttpAPI;

namespace Uninstall.Utilites
{
    /// <summary>
    /// Sends the plain-text feedback of the exit survey.
    /// </summary>
    class FeedBack
    {
        public HttpResponse Send(StringBuilder content)
        {
            return ServiceAPI.Post("feedback", new Dictionary<string, string> { { "content", content.ToString() } });
        }
    }
}
