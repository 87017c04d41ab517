/*
 * Payload of InfoWatcher events: message type and text, affected paths, action and configuration.
 */
using ObdeDex;

namespace BravaTec
{
    public class InfoWatcher
    {
        public ConfigurationV2 config;
        public Messagetype type;
        public string message = "";
        public string file = "";
        public string oldfile = "";
        public string action = "";
    }
}
