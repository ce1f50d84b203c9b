/*
 * Holds the connection details for one stream server: one or several URIs, credentials, a client
 * name and extra JSON data. Each node is tagged with a feature type and a state flag, which the
 * constructor requires.
 */
using System;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    public class AirStreamServerNode
    {
        public string Uri { get; set; }

        public string[] Uris { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string Client { get; set; }

        public JObject Data { get; set; }

        public AirFeatureTypeEnum Featuretype { get; set; }

        public bool State { get; set; }

        public AirStreamServerNode(bool state, AirFeatureTypeEnum featuretyp)
        {
            State = state;
            Featuretype = featuretyp;
        }
    }
}
