using DalnoNix.AccessManager.EnkySL;

namespace DalnoNix.AccessManager.EnkyAL {
    /// <summary>
    /// An EnkySL dongle read with a product key, else with a service key.
    /// </summary>
    public class EnkyALAccessProvider : IAccessProvider {
        public string Name { get; } = "EnkyAL";

        private readonly EnkySLAccessProvider _product;
        private readonly EnkySLAccessProvider _service;

        /// <summary>
        /// Each key holds the developer id in its high 32 bits and the product id in its low 32 bits.
        /// </summary>
        public EnkyALAccessProvider(ulong productKey, ulong serviceKey)
        {
            _product = new EnkySLAccessProvider(productKey);
            _service = new EnkySLAccessProvider(serviceKey);
        }

        public string GetAccessIdentifier() {
            return _product.GetAccessIdentifier() ?? _service.GetAccessIdentifier();
        }
    }
}
