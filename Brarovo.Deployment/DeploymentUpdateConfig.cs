/*
 * XML-serializable setting that exposes the update location both as a string and as a Uri.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.Deployment
{
    public sealed class DeploymentUpdateConfig : IDeploymentUpdateConfig
    {
        [XmlElement]
        public string Url
        {
            get { return updateUri.ToString(); }
            set {
                if (value == null) {
                    throw new ArgumentNullException("Url");
                }
                updateUri = new Uri(value.TrimStart('\\', '/'), UriKind.RelativeOrAbsolute);
            }
        }

        [XmlIgnore]
        Uri updateUri = new Uri("update", UriKind.RelativeOrAbsolute);

        [XmlIgnore]
        public Uri UpdateUri
        {
            get { return updateUri; }
        }
    }
}
