using static CvEntitiesMsg;

namespace GALLANIX.WebServer.Services
{
    public static class CVWebUtil
    {
        /// <summary>A client named by its id, or else by its name.</summary>
        public static ClientEntity GetConvertedClientEntity(string client)
        {
            return int.TryParse(client, out int clientId)
                ? new ClientEntity() { clientId = clientId }
                : new ClientEntity() { clientName = client };
        }
    }
}
