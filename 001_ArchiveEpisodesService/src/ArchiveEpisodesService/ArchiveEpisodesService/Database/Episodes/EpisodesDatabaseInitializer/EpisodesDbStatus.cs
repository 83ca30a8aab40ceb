namespace ArchiveEpisodesService.Database.Episodes
{
    public enum EpisodesDbStatus
    {
        /// <summary>
        /// DB is ready to use, its engine isn't stopped and all the archives are initialized.
        /// </summary>
        Ready = 0,
        /// <summary>
        /// DB engine is stopped but all of the archives are not set to <see cref="ArchiveStatus.PermanentlyUnavailable"/>."/>
        /// </summary>
        Stopped = 1,
        /// <summary>
        /// The database is being initialized.
        /// </summary>
        Initializing = 2,
        /// <summary>
        /// An error occured during initialization of the database.
        /// </summary>
        ErrorDuringInitialization = 3,
    }
}
