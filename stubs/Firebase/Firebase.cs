// Stand-in for the Firebase Unity SDK (Firebase, Firebase.Analytics): the dependency check completes
// with Available; analytics events are logged with their parameters.
using System.Linq;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
        UnavailableDisabled,
        UnavailableInvalid,
        UnavailableMissing,
        UnavailablePermission,
        UnavailableUpdating,
        UnavailableUpdaterequired,
        UnavailableOther
    }

    public sealed class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            UnityEngine.Debug.Log("[Firebase] CheckAndFixDependenciesAsync -> Available");
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        /// <summary>
        /// Only the string-valued constructor exists in this stub; the Firebase SDK's Parameter
        /// also takes long and double values.
        /// </summary>
        public Parameter(string parameterName, string parameterValue)
        {
            Name = parameterName;
            Value = parameterValue;
        }

        internal string Name { get; }
        internal string Value { get; }
    }

    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name)
        {
            UnityEngine.Debug.Log("[Firebase] LogEvent " + name);
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            string list = string.Join(", ", (parameters ?? new Parameter[0]).Where(p => p != null).Select(p => p.Name + "=" + p.Value));
            UnityEngine.Debug.Log("[Firebase] LogEvent " + name + " {" + list + "}");
        }
    }
}
