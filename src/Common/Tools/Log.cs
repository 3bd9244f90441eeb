using UnityEngine;

namespace SolreTec.Common.Tools
{
    public static class Log
    {
        public static void Error(string message) => Debug.LogError(message);
    }
}
