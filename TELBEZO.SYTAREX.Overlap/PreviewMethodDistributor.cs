using System;

namespace TELBEZO.SYTAREX.Overlap
{
    /// <summary>
    /// Plans methods on its own virtual resources without running them, so that Preview can show
    /// the schedule a run would have.
    /// </summary>
    internal class PreviewMethodDistributor
    {
        private readonly VirtualResourceManager vrManager = new VirtualResourceManager();

        public event EventHandler<OverlapStatusChangedArgs> OverlapStatusChanged;

        /// <summary>
        /// Places each method as Rose does, FindFit then Schedule, but starts nothing; then raises
        /// OverlapStatusChanged.
        /// </summary>
        public void AddMethodList(Method[] list)
        {
            foreach (Method method in list)
            {
                MethodResources methodResources = new MethodResources(method);
                DateTime startTimeGuess = vrManager.FindFit(methodResources);
                vrManager.Schedule(methodResources, startTimeGuess);
            }

            EventHandler<OverlapStatusChangedArgs> handler = OverlapStatusChanged;
            if (handler != null)
                handler(this, new OverlapStatusChangedArgs());
        }

        public string GetOverlapStatus()
        {
            return vrManager.ToXml().OuterXml;
        }
    }
}
