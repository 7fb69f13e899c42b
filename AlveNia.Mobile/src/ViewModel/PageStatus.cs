namespace AlveNia.Mobile.ViewModel
{
    public enum PageStatus
    {
        Initialized,
        Loading,
        LoadingSlow,
        LoadedData,
        LoadedNoData,
        LoadingFailed,
        LoadingCanceled,
        NoInternetAccess,

        /// <summary>
        /// The account has no project: shown as LoadedNoData, the view that offers to add one.
        /// </summary>
        NoProject = LoadedNoData
    }

    public enum RecordChangeAction
    {
        Add,
        Update,
        Delete
    }

    /// <summary>
    /// Error codes the server answers with.
    /// </summary>
    public enum ServiceException
    {
        Modem_NotFound,
        Invalid_Modem,
        Unauthorized_Account,
        User_Unidentified,
        Not_Found
    }
}
