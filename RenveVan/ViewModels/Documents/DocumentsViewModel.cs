/*
 * Loads the member's document files from the directory service into a Folder tree for display, and
 * builds child view models for subfolders that reuse the parent's services. A load marks the model
 * busy and cancels the previous request's continuation. It then finishes in OnLoadFilesCompleted
 * on the calling synchronization context, which either raises Error or rebuilds Root and announces
 * EmptyList and Root.
 */
using RenveVan.Data;
using RenveVan.Services;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RenveVan.ViewModels.Documents
{
    public class DocumentsViewModel : AbstractViewModel
    {
        protected readonly IDirectoryService Service;
        private Command _loadFilesCommand;
        public bool CanRefresh { get; private set; }
        public bool EmptyList { get; private set; }
        public Folder Root { get; private set; }

        #region Constructor

        public DocumentsViewModel(IPhoneFeatureService phoneService, IDirectoryService service) : base(phoneService)
        {
            if (service == null) throw new ArgumentNullException(nameof(service));
            Service = service;
            CanRefresh = true;
        }
        #endregion

        #region Methods
        /// <summary>
        /// The child shows a folder that is already loaded, so CanRefresh is false and
        /// LoadFilesCommand stays disabled for it.
        /// </summary>
        public DocumentsViewModel CreateFromFolder(Folder folder)
        {
            return new DocumentsViewModel(PhoneService, Service)
            {
                Root = folder,
                CanRefresh = false
            };
        }

        public Command LoadFilesCommand
        {
            // Created on first use; it runs only while not busy and while refreshing is allowed.
            get { return _loadFilesCommand ?? (_loadFilesCommand = new Command(ExecuteLoadFilesCommand, () => !IsBusy && CanRefresh)); }
        }

        private void ExecuteLoadFilesCommand()
        {
            if (IsBusy) return;
            LoadFiles();
        }

        private CancellationTokenSource _lastCancelSource;

        public void LoadFiles()
        {
            IsBusy = true;
            LoadFilesCommand.ChangeCanExecute();
            // Cancelling the old token stops only the old continuation, so a replaced request
            // neither clears IsBusy nor touches Root; the newest one does both. The caller needs a
            // synchronization context, as FromCurrentSynchronizationContext throws without one.
            _lastCancelSource?.Cancel();
            _lastCancelSource = new CancellationTokenSource();
            CancellationToken cancellationToken = _lastCancelSource.Token;
            Service.GetFilesAsync(cancellationToken).ContinueWith(OnLoadFilesCompleted,
                cancellationToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        #endregion


        #region Events

        public event EventHandler<ErrorEventArgs> Error;

        private void OnLoadFilesCompleted(Task<IList<File>> loadTask)
        {
            IsBusy = false;
            LoadFilesCommand.ChangeCanExecute();
            // On a fault, Root and EmptyList keep their previous values and Error carries the
            // task's AggregateException.
            if (loadTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(loadTask.Exception));
                return;
            }

            EmptyList = loadTask.Result.Count == 0;

            Root = new Folder();
            foreach (var f in loadTask.Result)
            {
                Root.Add(f);
            }

            // The setters raise no notifications, so both properties are announced here once both
            // are set.
            OnPropertyChanged("EmptyList");
            OnPropertyChanged("Root");
        }
        #endregion
    }
}
