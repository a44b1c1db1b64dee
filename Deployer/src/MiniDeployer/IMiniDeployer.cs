/*
 * Disposable contract for a view that shows a project name, status text with optional progress,
 * and closes.
 */
using System;

namespace Talnelio.DE2.MiniDeployer
{
    public interface IMiniDeployer : IDisposable
    {
        void SetProjectName(string projectName);
        void ShowProgress(string status, double? progress);
		void CloseView();
    }
}
