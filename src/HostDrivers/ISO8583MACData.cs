/*
 * Holds up to ten strings by 1-based position and joins them in position order into one string;
 * Clear resets every slot to empty.
 */
namespace TELNOVO.PaymentTransactionEngine.HostDrivers
{
    public class ISO8583MACData
    {
        private const int MaxDataElements = 10;

        private string[] _dataList = new string[MaxDataElements];

        public ISO8583MACData() {}

        public void Clear()
        {
            for (int i = 0; i < MaxDataElements; i++)
                _dataList[i] = string.Empty;
        }

        // Bit referenced are 1 based
        public void Set(int i, string dataElement)
        {
            // Positions outside 1 to 10 throw an index exception; a slot that was never set stays
            // null until Clear runs, and the join treats it as empty.
            _dataList[i - 1] = dataElement;
        }

        // Bit referenced are 1 based
        public string Get(int i)
        {
            return _dataList[i - 1];
        }

        public string GetDataElementString()
        {
            return string.Join(string.Empty, _dataList);
        }

    }
}
