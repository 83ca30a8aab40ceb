namespace ArchiveEpisodesService.Utils
{
    /// <summary>
    /// Runs an external process without a window and reports through the bool result whether it
    /// finished within the given timeout.
    /// </summary>
    public interface IProcessService
    {
        /// <summary>
        /// Метод запуска внешнего процесса с ожиданием его завершения
        /// </summary>
        /// <param name="processName"> Полный путь к исполняемому файлу с расширением</param>
        /// <param name="processArgs"> Параметры запуска исполняемого файла</param>
        /// <param name="waitTimeoutMs"> Время ожидания завершения процесса</param>        
        /// <param name="outputString"> Возвращаемый поток процесса</param> 
        /// <returns>bool</returns>
        bool LaunchProcessSilently(string processName, string processArgs, int waitTimeoutMs, out string outputString);
    }
}
