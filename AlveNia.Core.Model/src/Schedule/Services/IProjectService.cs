/*
 * Declares the account-scoped project operations: creating, updating, reading and deleting
 * projects, and pairing modems and devices, mostly as asynchronous tasks.
 */
using AlveNia.Core.Model.DeviceManagement;
using System.Threading.Tasks;


namespace AlveNia.Core.Model.Schedule.Services
{
    public interface IProjectService
    {
        Task CreateProject(string accountId, Project project);
        Task UpdateProject(string accountId, Project project);

        Task<Project> GetProject(string accountId, string projectId);

        Task DeleteProject(string accountId, Project project);
        /// <summary>
        /// Pairing results come back as a bool, and UnPairModem accepts a nullable modem reference
        /// where PairModem requires one.
        /// </summary>
        Task<bool> PairModem(string accountId, string projectId, long modemRef);
        Task<bool> UnPairModem(string accountId, string projectId, long? modemRef);
        Task ReplaceModem(string accountId, Project project, Modem modem);
        /// <summary>
        /// GetDevice is the only synchronous member and takes a Project object rather than a
        /// project id.
        /// </summary>
        DeviceSchedule GetDevice(string accountId, Project project, ulong deviceId);

        /// <summary>
        /// PairDevice and UnpairDevice take no account id or project, only the device id and an
        /// optional modem id.
        /// </summary>
        Task<AlveNia.Core.Model.DeviceManagement.Device> PairDevice(ulong deviceId, long? modemId);
        Task<bool> UnpairDevice(ulong deviceId, long? modemId);
    }
}
