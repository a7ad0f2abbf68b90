/*
 * The call log of a phone, page by page, in four lists (all, missed, incoming, outgoing) read
 * from the exchange's call records; and the caller history of the chosen call's number.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Communicator.Services.DTO;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Helpers;
using Models;
using ViewModels.Globals;
using ViewModels.Messages;

namespace ViewModels
{
    /// <summary>
    /// Each list has its own paging offset in _skips, indexed like Lists and the tabs. _sync makes
    /// a reload and a next-page read run one at a time. Server calls run on a pool thread, and the
    /// collections are changed on the UI thread.
    /// </summary>
    public class CallHistoryViewModel : ViewModelBase
    {
        /// <summary>
        /// Number of call records asked for per page and list.
        /// </summary>
        public const int PageSize = 25;
        /// <summary>GetCDRByDirection: 1 = calls made from the number, 2 = calls to it.</summary>
        private const int Outgoing = 1, Incoming = 2;

        /// <summary>
        /// _skips[i] counts the raw records already fetched for Lists[i], filtered or not.
        /// </summary>
        private readonly int[] _skips = new int[4];
        private readonly object _sync = new object();
        private string _extension;
        private int _selectedTabIndex;
        private CallHistoryItem _selectedCall;
        private List<CallHistoryItem> _callerHistory = new List<CallHistoryItem>();

        public CallHistoryViewModel(IGlobalProperty globalProperty)
        {
            GlobalProperty = globalProperty;
            // The order must match the tab indices 0 to 3 used by ReadPage and SelectedTabIndex.
            Lists = new[] { AllCalls, MissedCalls, IncomingCalls, OutgoingCalls };
            // Reloads on every change of the switchboard's contact. The returned task is not
            // awaited.
            Messenger.Default.Register<SwitchboardSelectedContactMessage>(this, m => GetCallLogNew("LogNew - ContactChanged"));
        }

        public IGlobalProperty GlobalProperty { get; }

        public ObservableCollection<CallHistoryItem> AllCalls { get; } = new ObservableCollection<CallHistoryItem>();
        public ObservableCollection<CallHistoryItem> MissedCalls { get; } = new ObservableCollection<CallHistoryItem>();
        public ObservableCollection<CallHistoryItem> IncomingCalls { get; } = new ObservableCollection<CallHistoryItem>();
        public ObservableCollection<CallHistoryItem> OutgoingCalls { get; } = new ObservableCollection<CallHistoryItem>();
        private ObservableCollection<CallHistoryItem>[] Lists { get; }

        /// <summary>The tab shown: 0 all, 1 missed, 2 incoming, 3 outgoing; scrolling pages that list.</summary>
        public int SelectedTabIndex { get => _selectedTabIndex; set => Set(ref _selectedTabIndex, value); }

        /// <summary>The phone whose calls are listed: the switchboard's chosen contact's, else the user's own.</summary>
        public string Extension
        {
            get => _extension;
            private set => Set(ref _extension, value);
        }

        public CallHistoryItem SelectedCall
        {
            get => _selectedCall;
            set
            {
                // Only a real change reloads the history: up to 5 latest records of the call's
                // DialNumber in both directions, read on the calling thread. Null gives an empty
                // list.
                if (Set(ref _selectedCall, value))
                    CallerHistory = value == null ? new List<CallHistoryItem>() : Read(value.DialNumber, 0, 5, 0);
            }
        }

        /// <summary>The latest calls of the chosen call's number.</summary>
        public List<CallHistoryItem> CallerHistory { get => _callerHistory; private set => Set(ref _callerHistory, value); }

        /// <summary>Starts the log again from its first page (the phone may have changed).</summary>
        public Task GetCallLogNew(string logTag)
        {
            return Task.Run(() =>
            {
                lock (_sync)
                {
                    // Falls back to the logged-in contact when the switchboard has no contact
                    // chosen. A null Extension makes Read return empty pages.
                    Extension = (GlobalProperty.SwitchboardSelectedContactElement ?? GlobalProperty.CurrentContext.DataContext.LoggedInContact)?.DefaultExtension?.Extension;
                    // Resetting every offset starts all four lists from their first record for the
                    // new phone.
                    Array.Clear(_skips, 0, _skips.Length);
                    // Reads the first page of each list in tab order while holding the lock, so a
                    // GetMoreCallLog arriving meanwhile is dropped.
                    var pages = Enumerable.Range(0, Lists.Length).Select(ReadPage).ToList();
                    // The UI update is queued, so it may run after the lock is released. It
                    // replaces each list's contents with its new page.
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        for (int i = 0; i < Lists.Length; i++)
                        {
                            Lists[i].Clear();
                            pages[i].ForEach(Lists[i].Add);
                        }
                    });
                }
            });
        }

        /// <summary>Adds the next page to the list shown; a request while one is read is dropped.</summary>
        public Task GetMoreCallLog()
        {
            // The tab is taken before the task starts, so the page goes to the list shown when the
            // request was made, even if the tab changes meanwhile.
            int tab = SelectedTabIndex;
            return Task.Run(() =>
            {
                // A read already in progress makes this request return without doing anything.
                if (!Monitor.TryEnter(_sync))
                    return;
                try
                {
                    var page = ReadPage(tab);
                    DispatcherHelper.CheckBeginInvokeOnUI(() => page.ForEach(Lists[tab].Add));
                }
                finally
                {
                    Monitor.Exit(_sync);
                }
            });
        }

        private List<CallHistoryItem> ReadPage(int tab)
        {
            // Tab 0 reads both directions (GetCDR), tab 3 reads Outgoing, and tabs 1 and 2 read
            // Incoming.
            int direction = tab == 0 ? 0 : tab == 3 ? Outgoing : Incoming;
            var page = Read(Extension, direction, PageSize, _skips[tab]);
            // The offset grows by the raw count before the missed filter. Example: 25 incoming
            // records with 3 unanswered add 3 rows to the missed list, and its offset rises by 25.
            // A page may therefore add no rows at all.
            _skips[tab] += page.Count;
            return tab == 1 ? page.Where(c => !c.Answered).ToList() : page;
        }

        private List<CallHistoryItem> Read(string number, int direction, int take, int skip)
        {
            var company = GlobalProperty.CurrentContext.DataContext.CurrentCompany;
            // A blank number or no current company gives an empty list without calling the
            // service.
            if (string.IsNullOrEmpty(number) || company == null)
                return new List<CallHistoryItem>();
            try
            {
                var service = GlobalProperty.CurrentContext.CommunicatorHandler.CommunicatorService;
                List<CDR> cdrs = direction == 0 ? service.GetCDR(company.Id, number, take, skip) : service.GetCDRByDirection(company.Id, number, take, skip, direction);
                // Numbers are hidden for users without the ChangeHideCLIFromAnonymous right.
                bool hideOwnNumber = !GlobalProperty.HaveAccess(Functions.ChangeHideCLIFromAnonymous);
                return (cdrs ?? new List<CDR>()).Where(c => c != null).Select(c =>
                {
                    var item = new CallHistoryItem(c, GlobalProperty.CurrentContext.DataContext, hideOwnNumber);
                    // The direction is judged against the number queried, not the extension of the
                    // list.
                    item.OutgoingCall = item.IsOutGoingCall(number, null);
                    return item;
                }).ToList();
            }
            catch (Exception ex)
            {
                // Errors give an empty list, so ReadPage leaves that list's offset unchanged.
                Logger.LogError(ex, "CallHistoryViewModel.Read()");
                return new List<CallHistoryItem>();
            }
        }
    }
}
