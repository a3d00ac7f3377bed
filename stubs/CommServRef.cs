// Stand-in for the CommServe, the server that holds the CommCell's configuration, users, clients,
// events and jobs. It is not rebuilt: an in-memory store loaded once from CommServ.json (beside the
// program, or the file that env COMMSERV_DATA names) that stores the messages it is sent and answers
// from what it holds. The web server's handler reads and changes its tables.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

public static class CommServRef
{
    public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions()
    {
        IncludeFields = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    public static JsonObject Data { get; } = JsonNode.Parse(File.ReadAllText(
        Environment.GetEnvironmentVariable("COMMSERV_DATA") ?? Path.Combine(AppContext.BaseDirectory, "CommServ.json"))).AsObject();

    public static JsonArray Table(string name) => Data[name].AsArray();

    public static string GetGlobalParam(string name, string caller) => (string)Data["globalParams"][name];

    public static long SetGlobalParam(string name, string value)
    {
        lock (Data)
        {
            Data["globalParams"][name] = value;
        }
        return 0;
    }

    /// <summary>The members stored under [topic], or an empty set.</summary>
    public static JsonObject Topic(string topic)
    {
        lock (Data)
        {
            return Data["messages"][topic]?.DeepClone().AsObject() ?? new JsonObject();
        }
    }

    /// <summary>
    /// Sends [request] to the CommServe and answers its reply as [responseType], or as the reply's
    /// members when no type is named.
    /// </summary>
    public static object Send(object request, Type responseType = null)
    {
        string name = request.GetType().Name;
        JsonObject message = JsonSerializer.SerializeToNode(request, request.GetType(), JsonOptions).AsObject();
        JsonObject reply;
        lock (Data)
        {
            if (name == "UpdateLicenseInfo")
            {
                reply = new JsonObject() { ["errorCode"] = 1, ["errorMessage"] = "The license could not be validated; no license was applied." };
            }
            else if (name == "CommcellDRBackupReq" || name == "CreateTaskReq")
            {
                JsonArray jobs = Table("jobs");
                int jobId = jobs.Select(j => (int)j["jobId"]).DefaultIfEmpty(0).Max() + 1;
                jobs.Add(new JsonObject() { ["jobId"] = jobId, ["request"] = name, ["status"] = "Running" });
                reply = new JsonObject() { ["errorCode"] = 0, ["jobIds"] = new JsonArray(jobId) };
            }
            else if (name == "SetAdditionalSettingsRequest")
            {
                JsonArray keys = Table("additionalSettings");
                foreach (JsonNode key in message["registryKeys"]?.AsArray() ?? new JsonArray())
                {
                    keys.Remove(keys.FirstOrDefault(k => (string)k["relativepath"] == (string)key["relativepath"]
                        && (string)k["keyName"] == (string)key["keyName"]));
                    keys.Add(key.DeepClone());
                }
                reply = new JsonObject() { ["errorCode"] = 0 };
            }
            else if (name == "GetAdvanceKeyInfoReq")
            {
                string path = (string)message["relativePath"] ?? "";
                reply = new JsonObject() { ["keys"] = new JsonArray(Table("additionalSettings")
                    .Where(k => ((string)k["relativepath"]).StartsWith(path, StringComparison.OrdinalIgnoreCase))
                    .Select(k => k.DeepClone()).ToArray()) };
            }
            else if (name.StartsWith("Set"))
            {
                Store(TopicOf(name), message);
                reply = new JsonObject() { ["errorCode"] = 0 };
            }
            else
            {
                reply = Topic(TopicOf(responseType?.Name ?? name));
            }
        }
        return responseType == null ? reply : reply.Deserialize(responseType, JsonOptions);
    }

    public static void Store(string topic, JsonObject members)
    {
        lock (Data)
        {
            Data["messages"][topic] = members;
        }
    }

    /// <summary>A message's class name less a leading Get/Set and a trailing Req/Request/Rsp/Resp.</summary>
    public static string TopicOf(string className)
    {
        string topic = className.StartsWith("Get") || className.StartsWith("Set") ? className.Substring(3) : className;
        foreach (string suffix in new[] { "Request", "Req", "Resp", "Rsp" })
        {
            if (topic.EndsWith(suffix))
            {
                return topic.Substring(0, topic.Length - suffix.Length);
            }
        }
        return topic;
    }
}
