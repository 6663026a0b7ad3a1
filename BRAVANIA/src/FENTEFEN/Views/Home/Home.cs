/*
 * Code-behind for an Android Blazor home screen that switches between Files, Downloads and Queue
 * tabs, shows item counts for each, and passes toolbar actions to the static instance of the
 * matching list view. The constructor stores the instance in a static field and wires callbacks on
 * AddFile, AddList and the back button. OnInitialized selects the Files tab and, only when
 * permission is granted, creates folders and subscribes to download-completion events. Dispose
 * removes all three event handlers. Events and background threads re-render through InvokeAsync so
 * the UI is touched on the renderer's dispatcher.
 */
using Android.Graphics;
using Microsoft.AspNetCore.Components;
using BRAVANIA.FENTEFEN;
using BRAVANIA.FENTEFEN.Libraries;
using BRAVANIA.FENTEFEN.Solutions;
using BRAVANIA.FENTEFEN.Views;
using BRAVANIA.FENTEFEN.Views.Shared;

namespace BRAVANIA.FENTEFEN.Views.Home
{
    public partial class Home : ComponentBase, IDisposable
    {
        /// <summary>
        /// Static handle to the instance most recently constructed; each new Home overwrites it.
        /// </summary>
        public static Home _Home;
        private HomePage _HomePage;

		//---------------------------------------------
		// The Js line is a global js runtime. do not erase it

		[Inject] private Microsoft.JSInterop.IJSRuntime Js { get; set; }


		//---------------------------------------------

        public Home()
        {
            _Home = this;
            _HomePage = new HomePage();
            // These callbacks are assigned with =, not +=, so they replace any handler set before;
            // each refreshes one list plus the counts.
            AddFile.StartAction = () => UpdateDefaultList();
            AddFile.QueueAction = () => UpdateQueueList();

            AddList.StartAction = () => UpdateDefaultList();
            AddList.QueueAction = () => UpdateQueueList();

            // The event is static and subscribed in the constructor; Dispose unsubscribes it.
            QueueTimerService.OnStatusChange += StatusChanged;

            // The && chain short-circuits, so if AddFile.HidePage returns true the later calls are
            // skipped. Only when all three return false does the app go on to check the active
            // tab. The app finishes only when that tab's view is not in selection mode.
            RouteLayout.OnBackClicked = () =>
            {
                if (!AddFile._AddFile.HidePage() && !AddList._AddList.HidePage() && !DeleteFile._DeleteFile.HideDialog())
                {
                    if (_HomePage._BodyButtons.Downloads)
                    {
                        if (!DownloadsView._DownloadsView.IsSelectionMode())
                            MainActivity._MainActivity.Finish();
                    }
                    else if (_HomePage._BodyButtons.Queue)
                    {
                        if (!QueueView._QueueView.IsSelectionMode())
                            MainActivity._MainActivity.Finish();
                    }
                    else if (_HomePage._BodyButtons.Files)
                    {
                        if (!FilesView._FilesView.IsSelectionMode())
                            MainActivity._MainActivity.Finish();
                    }
                    else MainActivity._MainActivity.Finish();
                }
            };
        }

		protected override void OnInitialized()
		{
			base.OnInitialized();
			// Files is the tab shown first.
			_HomePage._BodyButtons.Files = true;
			UpdateBodyButtonsText();

			// Without permission the page navigates away and subscribes to nothing; the -= calls
			// in Dispose then remove nothing, which C# allows.
			if (!MainActivity.IsPermissionGranted()) RouteLayout.Router.NavigationTo("/Permission");
            else
            {
                FolderManagement.CreateFolders();

                // These handlers are added only when permission is granted, once for each page,
                // and Dispose removes them.
                DefaultDownloaderService.OnComplete += DownloadCompleted;
                QueueDownloaderService.OnComplete += DownloadCompleted;
            }
		}

        void StatusChanged(object o, EventArgs e)
        {
            // InvokeAsync moves StateHasChanged onto the renderer's dispatcher, because the event
            // can be raised from a service thread.
            InvokeAsync(() => StateHasChanged());
        }

        /// <summary>
        /// The int argument is not read; each completion refreshes the counts, and reloads the
        /// files list only when the Files tab is active.
        /// </summary>
        void DownloadCompleted(object o, int e)
        {
            // The returned task is discarded on purpose; the handler does not wait for the
            // refresh.
            _ = InvokeAsync(() =>
            {
                UpdateBodyButtonsText();
                if (_HomePage._BodyButtons.Files)
                    FilesView._FilesView.UpdateList();
            });
        }

        public void Dispose()
        {
            QueueTimerService.OnStatusChange -= StatusChanged;
            DefaultDownloaderService.OnComplete -= DownloadCompleted;
            QueueDownloaderService.OnComplete -= DownloadCompleted;
        }

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                // Bar colours are set once, on first render.
                MainActivity.SetNavigationBackGround(Color.White);
                MainActivity.SetStatusBackGround(Color.Rgb(44, 44, 44));

                // A non-empty LinkData on first render opens the add-file page straight away.
                if (!string.IsNullOrEmpty(MainActivity.LinkData))
                    AddClicked();
            }

            if (firstRender)
            {
                // Runs on its own thread so the 1500 ms sleep does not block rendering.
                // IsSomeThingNew becomes true when the last-seen version differs from the app
                // version code. The re-render goes through InvokeAsync because this thread is not
                // the renderer's.
                Thread thread = new(async () =>
                {
                    ASModel asm = new();

                    Thread.Sleep(1500);

                    _HomePage.IsSomeThingNew = asm.LastVersionSeenUpdates != asm.AppVersionCode;

                    await InvokeAsync(() => StateHasChanged());
                });

                thread.Start();
            }
        }

        /// <summary>
        /// Middle buttons are hidden only when switching to a different tab; clicking the active
        /// tab keeps them.
        /// </summary>
        private void BodyButtonClicked(HomePage.BodyButtonClickType clickType)
        {
            if (clickType == HomePage.BodyButtonClickType.Files)
            {
                if (!_HomePage._BodyButtons.Files)
                    HideMiddleButtons();

                _HomePage._BodyButtons.Files = true;
                // Progress ordering is left for Date on the Files tab. For example, with Order at
                // Progress, clicking Files calls OnOrderByChanged(Date), which stores Date,
                // reloads FilesView and re-renders.
                if (GetOrder() == HomePage.OrderBy.Progress)
                {
                    OnOrderByChanged(HomePage.OrderBy.Date);
                }
            }
            else if (clickType == HomePage.BodyButtonClickType.Downloads)
            {
                if (!_HomePage._BodyButtons.Downloads)
                    HideMiddleButtons();
                _HomePage._BodyButtons.Downloads = true;
            }
            else
            {
                if (!_HomePage._BodyButtons.Queue)
                    HideMiddleButtons();
                _HomePage._BodyButtons.Queue = true;
            }
        }

        /// <summary>
        /// async void, so callers cannot await it. The three counts are awaited one after another,
        /// and the single StateHasChanged at the end shows all labels together. For example, dn = 0
        /// gives "No item", 1 gives "1 item", and 3 gives "3 items". The queue label reads "No
        /// file" at zero.
        /// </summary>
        public async void UpdateBodyButtonsText()
        {
            int dn = await DefaultDownloadManagement.Count();

            if (dn == 0)
                _HomePage._BodyButtons.DownloadsCount = "No item";
            else _HomePage._BodyButtons.DownloadsCount = dn > 1 ? $"{dn} items" : $"{dn} item";

            int fc = await DownloadedFileManagement.Count();

            if (fc == 0)
                _HomePage._BodyButtons.FilesCount = "No file";
            else _HomePage._BodyButtons.FilesCount = fc > 1 ? $"{fc} files" : $"{fc} file";

            int qc = await QueueDownloadManagement.Count();

            if (qc == 0)
                _HomePage._BodyButtons.QueueCount = "No file";
            else _HomePage._BodyButtons.QueueCount = qc > 1 ? $"{qc} items" : $"{qc} item";

            StateHasChanged();
        }

        private void AddClicked()
        {
            AddFile._AddFile.ShowPage();
        }

        private void AddListClicked()
        {
            AddList._AddList.ShowPage();
        }

        /// <summary>
        /// UpdateBodyButtonsText is not awaited, so this StateHasChanged renders before the new
        /// counts arrive. The counts re-render on their own when ready.
        /// </summary>
        private void UpdateDefaultList()
        {
            if (_HomePage._BodyButtons.Downloads)
                DownloadsView._DownloadsView.UpdateList();

            UpdateBodyButtonsText();
            StateHasChanged();
        }


        private void UpdateQueueList()
        {
            if (_HomePage._BodyButtons.Queue)
                QueueView._QueueView.UpdateList();

            UpdateBodyButtonsText();
            StateHasChanged();
        }

		public HomePage.OrderBy GetOrder() { return _HomePage.Order; }
		/// <summary>
		/// The early return skips reloading a list when the order is unchanged. Only the Files or
		/// Downloads view reloads; the Queue view does not.
		/// </summary>
		private void OnOrderByChanged(HomePage.OrderBy order)
        {
            if (order == _HomePage.Order)
                return;

            _HomePage.Order = order;

            if (_HomePage._BodyButtons.Files)
                FilesView._FilesView.UpdateList();
            else if(_HomePage._BodyButtons.Downloads)
                DownloadsView._DownloadsView.UpdateList();

            StateHasChanged();
		}

        /// <summary>
        /// Public so other code can set which middle button set shows through the static handle;
        /// the multiselection flag is stored with it.
        /// </summary>
        public void ShowMiddleButtons(HomePage.MiddleButtons mb, bool multiselection = false)
        {
            _HomePage.Middle = mb;
            _HomePage.MultiSelection = multiselection;
            StateHasChanged();
        }

        public void HideMiddleButtons()
        {
            _HomePage.Middle = HomePage.MiddleButtons.None;
            StateHasChanged();
        }

        /// <summary>
        /// OnYesClick is set before the dialog opens, so confirming deletes from the Downloads
        /// view. The assignment replaces whatever target the last dialog used.
        /// </summary>
        private void OnDeleteClickForDownloads()
        {
            DeleteFile.OnYesClick = DownloadsView._DownloadsView.DeleteItems;
            DeleteFile._DeleteFile.ShowDialog();
            StateHasChanged();
        }

        /// <summary>
        /// These handlers only forward to the Downloads view instance.
        /// </summary>
        private void OnCopyLinkClickForDownloads()
        {
            DownloadsView._DownloadsView.CopyLink();
        }

        private void OnSelectAllClickForDownloads()
        {
            DownloadsView._DownloadsView.SelectAllItems();
        }

        private void OnPauseClickForDownloads()
        {
            DownloadsView._DownloadsView.PauseItems();
        }

        private void OnStopClickForDownloads()
        {
            DownloadsView._DownloadsView.StopItems();
        }

        private void OnPlayClickForDownloads()
        {
            DownloadsView._DownloadsView.StartItems();
        }

        private void OnAddToQueue()
        {
            DownloadsView._DownloadsView.SendToQueue();
        }

        private void OnRenameFileForDownloads()
        {
            DownloadsView._DownloadsView.RenameClicked();
        }

        /// <summary>
        /// Same pattern as the Downloads delete, with the queue view as the delete target.
        /// </summary>
        private void OnDeleteClickForQueue()
        {
            DeleteFile.OnYesClick = QueueView._QueueView.DeleteItems;
            DeleteFile._DeleteFile.ShowDialog();
            StateHasChanged();
        }

        /// <summary>
        /// From here, handlers forward queue actions to the QueueView instance.
        /// </summary>
        private void OnAddToDefault()
        {
            QueueView._QueueView.SendToDefault();
        }

        private void OnCopyLinkClickForQueue()
        {
            QueueView._QueueView.CopyLink();
        }

        private void OnSelectAllClickForQueue()
        {
            QueueView._QueueView.SelectAllItems();
        }

        private void OnRowMoveUpClickForQueue()
        {
            QueueView._QueueView.RowMoveUp();
        }

        private void OnRowMoveDownClickForQueue()
        {
            QueueView._QueueView.RowMoveDown();
        }

        private void OnRenameFileForQueue()
        {
            QueueView._QueueView.RenameClicked();
        }

        /// <summary>
        /// Same pattern again, with the files view as the delete target.
        /// </summary>
        private void OnDeleteClickForFiles()
        {
            DeleteFile.OnYesClick = FilesView._FilesView.DeleteItems;
            DeleteFile._DeleteFile.ShowDialog();
            StateHasChanged();
        }

        private void OnCopyLinkClickForFiles()
        {
            FilesView._FilesView.CopyLink();
        }

        private void OnSelectAllClickForFiles()
        {
            FilesView._FilesView.SelectAllItems();
        }

        private void OnLocationClickForFiles()
        {
            FilesView._FilesView.FileLocation();
        }

        /// <summary>
        /// Starts or stops the queue service depending on IsServiceRunning. The service call runs
        /// on a new thread rather than the caller's.
        /// </summary>
        private void StartStopQueueService()
        {
            Thread thread = new(() =>
            {
                if (QueueTimerService.IsServiceRunning)
                    MainActivity._MainActivity.StopService(new Android.Content.Intent(MainActivity._MainActivity, typeof(QueueTimerService)));
                else MainActivity._MainActivity.StartService(new Android.Content.Intent(MainActivity._MainActivity, typeof(QueueTimerService)));
            }
            );

            thread.Start();
        }
    }
}
