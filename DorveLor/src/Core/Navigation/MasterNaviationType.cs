/*
 * Lists navigation targets, from home and profile pages to trip, scan, location and sync screens.
 * No values are given, so members are numbered from 0 in declaration order, and inserting one
 * renumbers every member after it.
 */
namespace DorveLor.Core.Navigation
{
    public enum MasterNaviationType
    {
        GuardianHome,
        LastPage,
        DriverStatsHistory,
        Logout,
        RegisterGuardian,
        RegisterDriver,
        BookTrip,
        Welcome,
        BookedTrips,
        ScheduledTrips,
        TripRequests,
        RecentTrips,
        ScholarHome,
        Profile,
        DriverHome,
        Messages,
        Tutorial,
        DriverProfile,
        ScholarPage,
        PopPage,
        BarCode,
        TripDetails,
        ScanPage,
        TripDetailsMap,
        TripPaymentWebView,
        SyncDataPage,
        LoginExistingUser,
        LocationPage,
        LocationDetailPage
    }
}
