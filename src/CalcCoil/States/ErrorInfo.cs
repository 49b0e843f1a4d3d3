namespace CalcCoil.States
{
    public class ErrorInfo
    {
        private int _errorCode;
        public int ErrorCode
        {
            get { return _errorCode; }
            set
            {
                _errorCode = value;
                // Every assignment rereads the embedded resource. A code with no "code" + N
                // element makes the lookup return null, which throws.
                SetErrorMessage(_errorCode);
            }
        }
        public string ErrorMessage { get; private set; }

        private void SetErrorMessage(int errorCode)
        {
            string xmlString = new System.IO.StreamReader(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("CalcCoil.errorlist.xml")).ReadToEnd();
            var xmlDoc = new System.Xml.XmlDocument();
            // With no resolver, external entities and DTDs are not fetched.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xmlString);

            ErrorMessage = xmlDoc["root"]["code" + _errorCode]["message"].InnerText;
        }
    }
}
