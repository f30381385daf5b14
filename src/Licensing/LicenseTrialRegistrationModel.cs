/*
 * Screen model for requesting or extending a trial license. It prefills name, email and company
 * from the stored trial ticket text, validates name and email, starts a local trial and posts the
 * details to the profile's trial server. The request runs asynchronously through a chain of begin
 * callbacks, from WebRequestCallback to Response. The outcome reaches the view only as text
 * through OnAdditionalMessage, raised on the UI thread. A Conflict answer makes it resend the same
 * details as an extension request.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Net;
using System.Text.RegularExpressions;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.CaliburnInfrastructure;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Services;

namespace HibernatingRhinos.Profiler.Client.Licensing
{
    public class LicenseTrialRegistrationModel : ProfilerScreen
    {
        /// <summary>
        /// Handler signature for status text shown to the user; every call in this class passes
        /// false for ext.
        /// </summary>
        public delegate void AdditionalMessage(string msg, bool ext);

        public event AdditionalMessage OnAdditionalMessage;

        private readonly ILog logger = LogManager.GetLog(typeof(LicenseTrialRegistrationModel));
        private readonly ValidatableProperty<string> fullNameProperty = new ValidatableProperty<string>("Full Name")
        {
            Validators =
            {
                new RequiredAttribute(),
            },
            InitialValue = ""
        };
        private readonly ValidatableProperty<string> emailProperty = new ValidatableProperty<string>("Email")
        {
            Validators =
            {
                new RequiredAttribute(),
                new EmailAddressAttribute()
            },
            InitialValue = ""
        };
        private string company;
        private readonly IWindowManager windowManager;
        /// <summary>
        /// Only name and email are validated; company is free text.
        /// </summary>
        private ValidatablePropertyCollection validatableProperties;
        private bool isRequestTrialExtend;

        public bool IsExtendMode { get; set; }

        /// <summary>
        /// The raw ticket text is read first in the constructor, because the prefill lookups that
        /// follow depend on it.
        /// </summary>
        public string TrailTicketText { get; set; }

        public LicenseTrialRegistrationModel(IWindowManager windowManager)
        {
            this.windowManager = windowManager;

            TrailTicketText = InitialTrialService.GetTrialTicketText();
            fullNameProperty.InitialValue = GetTrailTicketProrerty("FullName");
            emailProperty.InitialValue = GetTrailTicketProrerty("Email");
            Company = GetTrailTicketProrerty("Company");
            validatableProperties = new ValidatablePropertyCollection
            {
                fullNameProperty,
                emailProperty,
            };
        }

        private string GetTrailTicketProrerty(string property)
        {
            if (string.IsNullOrEmpty(TrailTicketText))
            {
                return "";
            }
            try
            {
                Regex reg = new Regex(string.Format("{0}=(\\S+);", property));
                Match match = reg.Match(TrailTicketText);
                if (match.Success)
                {
                    return match.Groups[1].Value;
                }
            }
            catch { }
            return "";
        }

        public ValidatableProperty<string> FullName
        {
            get { return fullNameProperty; }
        }

        public ValidatableProperty<string> Email
        {
            get { return emailProperty; }
        }

        public string Company
        {
            get { return company; }
            set
            {
                company = value;
                NotifyOfPropertyChange(() => Company);
            }
        }

        public bool IsValid
        {
            get { return validatableProperties.IsValid; }
        }

        public string TrialUrl
        {
            get { return Profile.Current.TrialUrl; }
        }

        public string TrialExtendedUrl
        {
            get { return Profile.Current.TrialExtendedUrl; }
        }

        public string SiteTrialUrl
        {
            get { return Profile.Current.SiteTrialUrl; }
        }

        public bool RequestSent { get; private set; }

        /// <summary>
        /// Switching mode rewrites the window title, tooltip and alternative-route text together
        /// and notifies the view of each change.
        /// </summary>
        public bool IsRequestTrialExtend
        {
            get { return isRequestTrialExtend; }
            set
            {
                isRequestTrialExtend = value;
                DisplayName = (isRequestTrialExtend?"Extend trial license": "Get a trial license");
                StartTrailToolTip = (isRequestTrialExtend ? "Extend license for 15 days." : "Get a 30 days license.");
                Alternative = (isRequestTrialExtend ? "Alternative way to extend trial" : "Alternative way to request the trial");
                NotifyOfPropertyChange(() => DisplayName);
                NotifyOfPropertyChange(() => StartTrailToolTip);
                NotifyOfPropertyChange(() => Alternative);
            }
        }

        public string StartTrailToolTip { get; set; }

        public string Alternative { get; set; }

        public void OnSendRegistrationRequest()
        {
            // On invalid input every property is marked dirty, and nothing is started or sent.
            if (!IsValid)
            {
                validatableProperties.MarkAllAsDirty();
                return;
            }
            // The local trial starts and the window closes before the server answers, so
            // RequestSent only means the request was issued. The server's verdict arrives later
            // through OnAdditionalMessage.
            InitialTrialService.StartTrial(FullName.ValidatedValue, Email.ValidatedValue, Company);
            SendRegistrationRequest(InitialTrialService.GetTrialTicket());
            RequestSent = true;
            TryClose();
        }

        public void SendRegistrationRequest(Guid? trialTicket, bool extended = false)
        {
            try
            {
                // Form values are URL-escaped into the query string of a POST, with nulls sent as
                // empty. The ticket goes in a tracking-id cookie scoped to the target URL. Only
                // failures while setting up the request are logged and rethrown; errors in the
                // later asynchronous steps are not caught here.
                string content = string.Format("trial.fullname={0}&trial.email={1}&trial.company={2}",
                    Uri.EscapeDataString(FullName.ValidatedValue ?? ""),
                    Uri.EscapeDataString(Email.ValidatedValue ?? ""),
                    Uri.EscapeDataString(Company ?? ""));
                string url = extended ? TrialExtendedUrl : TrialUrl;
                var webRequest = WebRequest.CreateHttp(url + "?" + content);
                webRequest.Method = "POST";
                var cookies = new CookieCollection();
                cookies.Add(new Cookie("tracking-id", trialTicket.ToString()));
                webRequest.CookieContainer = new CookieContainer();
                webRequest.CookieContainer.Add(new Uri(url), cookies);
                webRequest.BeginGetRequestStream(WebRequestCallback, webRequest);
            }
            catch (Exception e)
            {
                logger.Warn("Could not start trial. Error: " + e);
                throw;
            }
        }

        /// <summary>
        /// Once the request stream step completes, this starts fetching the response and passes the
        /// request along as state.
        /// </summary>
        void WebRequestCallback(IAsyncResult result)
        {
            var request = (HttpWebRequest)result.AsyncState;
            request.BeginGetResponse(Response, request);
        }

        /// <summary>
        /// Runs on the asynchronous callback's thread, which is why every user message is
        /// marshalled to the UI thread.
        /// </summary>
        private void Response(IAsyncResult result)
        {
            HttpWebResponse response;
            var request = (HttpWebRequest)result.AsyncState;
            try
            {
                response = (HttpWebResponse)request.EndGetResponse(result);
            }
            catch (WebException e)
            {
                // HTTP error statuses arrive as a WebException that carries a response. No
                // response means the server wasn't reached, which is reported as a connection
                // failure.
                response = (HttpWebResponse)e.Response;
                if (response == null)
                {
                    Execute.OnUIThread(() =>
                    {
                        if (OnAdditionalMessage != null)
                        {
                            OnAdditionalMessage("Failed to connect to trial server, trial was not started.", false);
                        }
                    });
                    return;
                }
                switch (response.StatusCode)
                {
                    case HttpStatusCode.Conflict:
                        // A 409 Conflict sends a second request in extended mode with the same
                        // form data, and this method handles that outcome in turn.
                        SendRegistrationRequest(InitialTrialService.GetTrialTicket(), true);
                        return;
                    case HttpStatusCode.MethodNotAllowed:
                        break;
                }
            }

            Execute.OnUIThread(() =>
            {
                // A 405 is shown as an earlier double request, with the server's status
                // description used as the expiry date.
                if (response.StatusCode == HttpStatusCode.MethodNotAllowed)
                {
                    string text =
                        "You have already requested a trial license twice and it expired on " +
                        response.StatusDescription;
                    if (OnAdditionalMessage != null)
                    {
                        OnAdditionalMessage(text, false);
                        return;
                    }
                }
                else if (response.StatusCode != HttpStatusCode.OK)
                {
                    // Any other non-OK status, including ones raised as WebException and not
                    // handled above, shows the status description as the failure reason.
                    string text = "Failed to connect to trial server, trial was not started." +
                                  Environment.NewLine +
                                  string.Format("(Response code was: {0})", response.StatusDescription);
                    if (OnAdditionalMessage != null)
                    {
                        OnAdditionalMessage(text, false);
                        return;
                    }
                }
                else if (response.StatusCode == HttpStatusCode.OK)
                {
                    string text = "We have registered you for a trial license. Please check your email for the provided license and attach it here.";
                    if (OnAdditionalMessage != null)
                    {
                        OnAdditionalMessage(text, false);
                    }
                }
            });

        }
    }
}
