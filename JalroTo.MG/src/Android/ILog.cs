namespace JalroTo.MG.Android
{
    /// <summary>
    /// Описывает интерфейс классов вывода относительно statistics.
    /// </summary>
    public interface ILog
    {
        void Log(string message);
        void LogFmt(string message);
    }
}
