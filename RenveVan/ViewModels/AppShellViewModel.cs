/*
 * Fetches the release record for a platform and decides whether it is newer than the installed
 * package. LoadReleaseInformation starts the fetch, and the completion handler runs on the
 * caller's synchronization context. That handler stores Release, raises Error if the fetch failed,
 * and raises NewReleaseAvailable only when the release build is strictly greater than the
 * installed one. A build containing a dot is parsed as a dotted version; a build without a dot is
 * treated as a packed build code and split by BuildCodeToVersion.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RenveVan.Data;
using RenveVan.Services;

namespace RenveVan.ViewModels
{
	public class AppShellViewModel: AbstractViewModel
    {
        private readonly IDirectoryService _service;

        public AppShellViewModel(IPhoneFeatureService phoneService, IDirectoryService service) : base(phoneService)
        {
            _service = service;
	    }

        public AppRelease Release { get; private set; }

        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<EventArgs> NewReleaseAvailable;

        public void LoadReleaseInformation(string runtimePlatform)
        {
            // The continuation runs on the synchronization context current at this call, so the
            // events fire there. No cancellation token is attached, so the result of every call
            // gets handled.
            _service.GetReleaseInformationAsync(runtimePlatform).ContinueWith(OnLoadReleaseInformationCompleted, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Called by the task completion event. Handles erorrs that occurred during load and bubbles them up.
        /// Once successfull, calls the completion event to inform the view of changes.
        /// </summary>
        private void OnLoadReleaseInformationCompleted(Task<AppRelease> loadTask)
        {
            if (loadTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(loadTask.Exception));
                return;
            }

            Release = loadTask.Result;

            if (Release != null)
            {
                Version installedVersion;
                Version newVersion;
                try
                {
                    // Both versions are parsed the same way as the release build: when it has no
                    // dot, the installed package version is also read as a packed code.
                    if (Release.Build.IndexOf('.') == -1)
                    {
                        installedVersion = BuildCodeToVersion(PhoneService.GetPackageVersion(false));
                        newVersion = BuildCodeToVersion(Release.Build);
                    } 
                    else
                    {
                        installedVersion = new Version(PhoneService.GetPackageVersion(false));
                        newVersion = new Version(Release.Build);
                    }
                } catch (Exception) { return; }

                if (newVersion > installedVersion)
                    NewReleaseAvailable?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Converts a build code to a version object
        /// </summary>
        private Version BuildCodeToVersion(string buildCode)
        {
            var versionParts = new List<int>();
            // Digits are taken two at a time from the right, and a single leftover digit forms the
            // last part. For example, "1020304" yields 04, 03, 02 and then 1, stored as [4,3,2,1].
            while (buildCode.Length > 0)
            {
                var code = buildCode;
                if (buildCode.Length >= 2)
                    code = buildCode.Substring(buildCode.Length - 2, 2);
                buildCode = buildCode.Substring(0, buildCode.Length - code.Length);
                versionParts.Add(int.Parse(code));
            }
            return new Version(versionParts[3], versionParts[2], versionParts[1], versionParts[0]);
        }
    }
}
