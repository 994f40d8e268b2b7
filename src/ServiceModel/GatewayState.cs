namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// Negative values are error or not-yet-ready states and zero is Idle, so a default
    /// GatewayState reads as Idle.
    /// </summary>
    public enum GatewayState
    {
        /// <summary>
        /// The gateway has successfully connected to the server, but has not finished refreshing its model data.
        /// </summary>
        Initializing = -3,

        /// <summary>
        /// An error has occurred with the gateway connection.
        /// </summary>
        Error = -2,

        /// <summary>
        /// The project is active but the model is not deployed correctly
        /// or DeploymentData is not up-to-date with the deployment.
        /// </summary>
        ProjectMismatch = -1,

        /// <summary>
        /// The server is not running a project.
        /// </summary>
        Idle = 0, 

        /// <summary>
        /// The model is currently deploying.
        /// </summary>
        Deploying = 1, 

        /// <summary>
        /// The server is running a project, but is not connected over the network.  A seemingly idle Stimulus Profile.
        /// </summary>
        ActiveButDisconnected = 2,

        /// <summary>
        /// The gateway is trying to connect to the server.
        /// </summary>
        Connecting = 3, 

        /// <summary>
        /// The gateway is actively maintaining a connection with the server.
        /// </summary>
        Active = 4, 

        /// <summary>
        /// The model is currently undeploying.
        /// </summary>
        Undeploying = 5
    }

}
