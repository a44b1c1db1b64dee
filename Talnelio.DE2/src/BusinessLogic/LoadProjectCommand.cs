/*
 * Loads a project as a command that reports progress. The constructor requires a non-null project
 * with a non-null, non-empty list of info stores. Executing it loads those stores, then looks for
 * the first info store marked as target. If that store has a root URL, the resolved cookie
 * authenticator is pointed at a cache location derived from that URL and loads its cookies.
 */
using System;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Contracts;
using System.Linq;
using Talnelio.Common.IoC;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.BusinessLogic
{
    public class LoadProjectCommand : CommandWithProgressStatusIndicator
    {
        private readonly InfoProject _project;

        public LoadProjectCommand(InfoProject project)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            if (project.InfoStores == null)
                throw new ArgumentNullException("project");

            if (!project.InfoStores.Any())
                throw new ArgumentException("List of InfoStores cannot be empty.", "project");

            _project = project;
        }

        public override bool CanExecuteAsync
        {
            get { return true; }
        }

        public override string Description
        {
            get { return "Opening project"; }
        }

        protected override bool ConcreteExecute()
        {
            _project.Load(_project.InfoStores, _progressStatusIndicator);

            LoadCookie();

            return true;
        }

        private void LoadCookie()
        {
            // The null-conditional chain returns null when there is no target store, its Roots is
            // null, or it has no roots; in each of those cases cookie loading is skipped.
            string targetUrl = _project.InfoStores.FirstOrDefault(x => x.IsTarget)?.Roots?.FirstOrDefault()?.Url;

            if(targetUrl != null)
            {
                var cookieAuthenticator = Container.Current.Resolve<ICookieAuthenticator>();

                // Caching is turned on and the location is set before LoadCookies, which uses
                // them.
                cookieAuthenticator.UseCache = true;

                cookieAuthenticator.CacheLocation = Utils.GetTalnelioSiteCookie(targetUrl);

                cookieAuthenticator.LoadCookies();
            }
        }
    }
}
