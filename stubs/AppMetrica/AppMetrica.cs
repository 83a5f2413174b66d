// Stand-in for the AppMetrica (Yandex) Unity plugin (global namespace): AppMetrica.Instance logs the
// events reported to it with their parameters.
using System.Collections.Generic;
using System.Linq;

public interface IYandexAppMetrica
{
    void ReportEvent(string message);
    void ReportEvent(string message, IDictionary<string, object> parameters);
}

public class AppMetrica : IYandexAppMetrica
{
    private static readonly AppMetrica _instance = new AppMetrica();

    public static IYandexAppMetrica Instance => _instance;

    public void ReportEvent(string message)
    {
        UnityEngine.Debug.Log("[AppMetrica] ReportEvent " + message);
    }

    public void ReportEvent(string message, IDictionary<string, object> parameters)
    {
        string list = parameters == null ? "" : string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
        UnityEngine.Debug.Log("[AppMetrica] ReportEvent " + message + " {" + list + "}");
    }
}
