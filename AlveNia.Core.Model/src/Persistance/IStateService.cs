/*
 * Declares the contract for the app's state and persistence. It covers loading, saving and
 * deleting an account's projects, status reports, history and server time, and pairing modems and
 * devices. It also stores the favorite project and the chosen language. Project calls take an
 * account id and a Guid project id, while device and modem ids are unsigned 64-bit numbers.
 * Projects is only meaningful after LoadProjects has run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using AlveNia.Core.Model.Accounts;
using AlveNia.Core.Model.DeviceManagement;
using AlveNia.Core.Model.Schedule;

namespace AlveNia.Core.Model.Persistance
{
    public interface IStateService
    {
        ObservableCollection<HistoryStatus> History { get; set; }

        /// <summary>
        /// The projects of the last LoadProjects call.
        /// </summary>
        IEnumerable<Project> Projects { get; }

        Task<IEnumerable<Project>> LoadProjects(string accountId);
        bool IsInternetAccessAvailable { get; }
        void DeleteLocalProjects(string accountId, Guid? projectId = null);
        void GetUnmodifiedProject(string accountId, Project project);
        Task<Project> SaveProjectAsync(string accountId, Project project);
        Task DeleteProject(string accountId, Guid projectId);
        Task<Project> GetProject(string accountId, Guid projectId);

        Subscription GetSubscription();

        Task<DateTimeOffset> GetServerTime();
        Task<StatusReport> GetStatusReport(string accountId, string routerId);
        /// <summary>
        /// Here the router id is a nullable long, while GetStatusReport takes it as a string.
        /// </summary>
        Task<ObservableCollection<HistoryStatus>> GetHistoryStatusAsync(string accountId, long? routerId, HistoryFilter historyFilter);

        Task<Device> PairDevice(ulong deviceId, ulong modemId);
        Task<bool> PairModem(string accountId, Guid projectId, ulong modemRef);
        Task<bool> UnPairModem(string accountId, Guid projectId, ulong modemRef);
        Task<bool> UnpairDevice(ulong deviceId, ulong modemId);

        Guid GetFavoriteProject(string accountId);
        void SaveFavoriteProject(string accountId, Guid projectId);

        Task<Device> GetDevice(ulong deviceId);
        Task<Modem> GetModem(ulong modemId);

        void SaveSelectedLanguage(string language);
        string GetSelectedLanguage();
    }
}
