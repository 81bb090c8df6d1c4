using System.Threading.Tasks;
using TraceModule.Enum;
using TraceModule.Model;

namespace TraceModule
{
    /// <summary>
    /// Turns a user action into one GA4 event and hands it to GA4Core.
    /// </summary>
    public class TracingUserAction
    {
        private static TracingUserAction _instance;
        private static object _lockInit = new object();

        private TracingUserAction()
        {
        }

        public static TracingUserAction Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockInit)
                    {
                        if (_instance == null)
                            _instance = new TracingUserAction();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// With isAsync false the event is queued on the calling thread, as a crash handler needs
        /// before the process ends.
        /// </summary>
        public void SubmitAction(EventCategory category, EventAction action, string label, string value = null, bool isAsync = true)
        {
            GA ga = CreateGA(category, action, label, value);
            if (isAsync)
            {
                Task.Run(() => GA4Core.Instance.CommitGA(ga));
            }
            else
            {
                GA4Core.Instance.CommitGA(ga);
            }
        }

        internal GA CreateGA(EventCategory category, EventAction action, string label, string value)
        {
            GA ga = new GA { WebClientID = GA4Service.Instance.AppSource };
            ga.Events.Add(new GAEvent
            {
                EventCategory = category.ToString(),
                Parmeter = GA4Service.Instance.CreateParameter(action.ToString(), label, value),
            });
            return ga;
        }
    }
}
