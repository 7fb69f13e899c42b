/*
 * Shows a paged history of status events for a project or its devices, fetched through the state
 * service thirty rows at a time. Shell navigation fills AccountId, ProjectId and DeviceIDs through
 * query properties before OnAppearingAsync loads the project and page zero. LoadMore advances the
 * shared _page counter and prepends the next page at the top of Data, while Refresh resets the
 * counter and replaces Data with page zero. Each fetched page is reversed before it is shown, and
 * GoBack returns to the device schedule or the project device list depending on how many device
 * ids were passed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using AlveNia.Core.Model.Persistance;
using AlveNia.Core.Model.Schedule;
using AlveNia.Mobile.Resources.Languages;
using AlveNia.Mobile.Views;

namespace AlveNia.Mobile.ViewModel
{
    [QueryProperty(nameof(AccountId), nameof(AccountId))]
    [QueryProperty(nameof(ProjectId), nameof(ProjectId))]
    [QueryProperty(nameof(DeviceIDs), nameof(DeviceIDs))]
    public partial class HistoryViewModel: ObservableObject
    {
        #region Services
        private readonly IStateService _stateService;
        private readonly IShellService _shellService;
        public static string ViewName { get; set; }
        #endregion

        #region ObservableProperties
        [ObservableProperty]
        public Project _project;

        [ObservableProperty]
        public string _projectId;

        [ObservableProperty]
        public string _accountId;

        [ObservableProperty]
        public List<UInt64> _deviceIDs;

        [ObservableProperty]
        public bool _isRefreshing;

        [ObservableProperty]
        public bool _isloading;

        [ObservableProperty]
        public bool _isloadingNewData;

        [ObservableProperty]
        public ObservableCollection<HistoryStatus> _data;

        [ObservableProperty]
        public int _loadCounter=0;
        #endregion

        /// <summary>
        /// Zero-based page index shared by every load. LoadMore advances it before fetching and
        /// steps it back when the page is empty or the fetch fails, so the next attempt asks for
        /// the same page again.
        /// </summary>
        private int _page = 0;
        /// <summary>
        /// Rows requested per page.
        /// </summary>
        private int _step = 30;
        public HistoryViewModel(IStateService stateService, IShellService shellService)
        {
            _stateService = stateService;
            _shellService = shellService;
            // Starts true so the loading state shows until OnAppearingAsync finishes, whatever its
            // outcome.
            Isloading = true;
            Data = new ObservableCollection<HistoryStatus>();
        }
        internal async virtual Task OnAppearingAsync()
        {
            try
            {
                // The project is fetched only while it is still null, so later appearances reuse
                // it. If ProjectId does not parse as a Guid, the exception is shown in the alert
                // below.
                Project ??= await _stateService.GetProject(AccountId, Guid.Parse(ProjectId));
                // With exactly one device id the project id is left out, so the query is narrowed
                // to that device alone. With a null list, an empty list or several ids, the
                // project id is sent.
                var filter = new HistoryFilter
                {
                    ProjectId = DeviceIDs?.Count == 1 ? null : ProjectId,
                    DeviceIDs = DeviceIDs,
                    Page = _page,
                    Row = _step
                };

                var events = await _stateService.GetHistoryStatusAsync(AccountId, (long)Project.ModemId, filter);
                // The page is appended in the reverse of the order the service returned it.
                foreach(var item in events.Reverse())
                {
                    Data.Add(item);
                }
            }
            catch (Exception ex)
            {
                await _shellService.DisplayAlert("Error", ex.Message, "Ok");
            }
            finally
            {
                Isloading = false;
            }
        }

        [RelayCommand]
        public async Task LoadMore(CollectionView collectionView)
        {
            IsloadingNewData = true;
            // Keeps the visible items in place while rows are inserted above them, so prepending a
            // page does not make the list jump.
            collectionView.ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepItemsInView;
            try
            {
                var filter = new HistoryFilter
                {
                    ProjectId = DeviceIDs?.Count == 1 ? null : ProjectId,
                    DeviceIDs = DeviceIDs,
                    Page = ++_page,
                    Row = _step
                };

                //Delete row with message "No more events"
                if (Data.FirstOrDefault()?.Message == "No more events")
                {
                    // The marker is removed before fetching so it never ends up between two pages.
                    Data.Remove(Data.First());
                }

                var newData = await _stateService.GetHistoryStatusAsync(AccountId, (long)Project?.ModemId, filter);

                if (newData.Count == 0)
                {
                    // An empty page puts a marker row at the top instead. Its minimum
                    // DateTimeOffset and No_Event type set it apart from real events.
                    Data.Insert(0, new HistoryStatus()
                    {
                        Message = "No more events",
                        Datetime = DateTimeOffset.MinValue,
                        Level = "Info",
                        Type = "No_Event"
                    });

                    collectionView.ScrollTo(0);
                    // Undoes the increment made in the filter, so the next LoadMore requests this
                    // page again.
                    _page--;
                    return;
                }
                // The page is reversed here, and AddNewEvents then places it above the existing
                // rows in that reversed order.
                AddNewEvents(new(newData.Reverse()));
                // Counts the pages added since the last refresh.
                LoadCounter++;
            }
            catch (Exception ex)
            {
                _page--;
                await _shellService.DisplayAlert(AppResources.Alert_Title_Error, AppResources.Error_Loading_Events, AppResources.Alert_Button_OK);
            }
            finally
            {
                IsloadingNewData = false;
            }
        }

        /// <summary>
        /// Prepends newData in its own order. For [a,b,c], c is held aside, then b and a are each
        /// inserted at index 0, giving [a,b,...old]. Finally c is inserted at index 2, giving
        /// [a,b,c,...old]. A single item is inserted at index 0. An empty page never reaches this
        /// method, because LoadMore returns first.
        /// </summary>
        void AddNewEvents(ObservableCollection<HistoryStatus> newData)
        {
            HistoryStatus lastItem = new HistoryStatus();
            for (int i = newData.Count - 1; i >= 0; i--)
            {
                if (i == newData.Count - 1)
                {
                    lastItem = newData[i];
                }
                else
                {
                    Data.Insert(0, newData[i]);
                }
            }
            Data.Insert(newData.Count - 1, lastItem);
        }

        [RelayCommand]
        public async Task Refresh()
        {
            IsRefreshing = true;
            try
            {
                // Without this reset, the next LoadMore would continue from the old page position.
                _page = 0; // Reset to first page
                var filter = new HistoryFilter
                {
                    ProjectId = DeviceIDs?.Count == 1 ? null : ProjectId,
                    DeviceIDs = DeviceIDs,
                    Page = _page,
                    Row = _step
                };
                Data.Clear(); // Clear current data before fetching new data
                // Assigning a new collection raises a change notification for Data, so bindings
                // switch to the replacement list.
                Data = new((await _stateService.GetHistoryStatusAsync(AccountId, (long)Project?.ModemId, filter)).Reverse());
                LoadCounter = 0;
                
            }
            catch (Exception ex)
            {
                await _shellService.DisplayAlert(AppResources.Alert_Title_Error, "Error while loading data", AppResources.Alert_Button_OK);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        [RelayCommand]
        public async Task GoBack()
        {
            // A single device id leads back to that device's schedule, passing its id. Any other
            // count leads back to the project device list.
            if (DeviceIDs.Count == 1)
            {
                var deviceScheduleParams = new Dictionary<string, object>
                {
                    { nameof(ProjectId), ProjectId },
                    { "DeviceId", DeviceIDs.FirstOrDefault() },
                    { nameof(AccountId), AccountId }
                };
                await _shellService.GoToAsync(nameof(DeviceScheduleView), deviceScheduleParams);
            }
            else
            {
                var projectDevicesParams = new Dictionary<string, object>
                {
                    { nameof(ProjectId), ProjectId },
                    { nameof(AccountId), AccountId }
                };

                await _shellService.GoToAsync(nameof(ProjectDevicesView), projectDevicesParams);
            }
        }
    }
}
