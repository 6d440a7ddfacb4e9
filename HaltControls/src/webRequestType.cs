/*
 * Selects the worker WebRequestProgressBar.PerformTask runs and the caption it shows.
 */
namespace HaltControls
{
    public enum WebRequestType
    {
        DownloadDataFromServer,
        GetTimeFromInternet,
        DownloadSiteGroups,
        DownloadUserData,
        UploadUserData,
        RegisterUser,
        VerifyUser,
        UpdateUserDetails
    }
}
