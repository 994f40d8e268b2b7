namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Container class for gateway task results
    /// </summary>
    public class GatewayTaskResultsContainer
    {
        /// <summary>
        /// Creates a new container based on the given parameters
        /// </summary>
        /// <param name="connectionNumber">The connection number this container is for</param>
        public GatewayTaskResultsContainer(uint connectionNumber)
        {
            // The connection number is set only here. The private setter keeps it fixed for the
            // life of the container.
            ConnectionNumber = connectionNumber;
        }

        /// <summary>
        /// Gets the connection number this container is for
        /// </summary>
        public uint ConnectionNumber { get; private set; }
    }

    /// <summary>
    /// Container class for gateway task results with two parameters
    /// </summary>
    /// <typeparam name="T1">Type of the first parameter</typeparam>
    /// <typeparam name="T2">Type of the second parameter</typeparam>
    public class GatewayTaskTwoParameterContainer<T1, T2> : GatewayTaskResultsContainer
    {
        /// <summary>
        /// Creates a new container based on the given parameters
        /// </summary>
        /// <param name="connectionNumber">The connection number this container is for</param>
        /// <param name="parameter">The first parameter</param>
        /// <param name="secondParameter">The second parameter</param>
        public GatewayTaskTwoParameterContainer(uint connectionNumber, T1 parameter, T2 secondParameter)
            : base(connectionNumber)
        {
            // Both parameters are assigned only in this constructor. Readers can rely on the pair
            // not changing after construction.
            FirstParameter = parameter;
            // T1 and T2 are unconstrained, so either parameter may be null or a default value.
            SecondParameter = secondParameter;
        }

        /// <summary>
        /// Gets the first parameter for this container
        /// </summary>
        public T1 FirstParameter { get; private set; }

        /// <summary>
        /// Gets the second parameter this for container
        /// </summary>
        public T2 SecondParameter { get; private set; }
    }
}
