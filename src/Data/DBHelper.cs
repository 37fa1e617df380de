/*
 * Joins the roaming application data folder and the given name with a forward slash.
 */
using System;
using System.Linq;

namespace Solviren.App.Desktop.Data
{
    public static class DBHelper
    {
        public static string GetDBPath(string dbName) 
            => string.Join("/", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), dbName);
    }
}
