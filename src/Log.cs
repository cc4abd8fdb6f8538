using System;
using System.IO;

namespace Api.Models.Log
{
    /// <summary>
    /// Levels of a log line.
    /// </summary>
    public static class Tipo
    {
        public const int Error = 3;
    }

    /// <summary>
    /// Appends one line (local time, level, message) to log.txt in the program's base folder.
    /// </summary>
    public class Log
    {
        private static readonly object bloqueo = new object();

        public void RegistraLog(string mensaje, int tipo)
        {
            string ruta = Path.Combine(AppContext.BaseDirectory, "log.txt");
            lock (bloqueo)
            {
                File.AppendAllText(ruta, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + tipo + "] " + mensaje + Environment.NewLine);
            }
        }
    }
}
