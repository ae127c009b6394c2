/*
 * Concrete deployment profile with a constructor for a source/destination pair and a factory for a
 * preset template.
 */
using System;

namespace SharedLib.Deployment
{
    [Serializable]
    public class DeploymentProfile : DeploymnetProfileBase
    {
        public DeploymentProfile() { }
        public DeploymentProfile(string source, string destination)
        {
            this.Source = source;
            this.Destination = destination;
        }
        /// <summary>
        /// The template compares on MixdOpt, User and Attributes together, rather than the base
        /// default of MixdOpt alone.
        /// </summary>
        public static DeploymentProfile GetTemplate()
        {
            return new DeploymentProfile
            { ComparisonLevel = CyClone.FileInfoLevel.MixdOpt | CyClone.FileInfoLevel.User | CyClone.FileInfoLevel.Attributes };
        }
    }
}
