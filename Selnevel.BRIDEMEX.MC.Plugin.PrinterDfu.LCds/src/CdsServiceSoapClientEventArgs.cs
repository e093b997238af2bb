namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds {
    using System;

    /// <summary>
    /// The fault detail the service's operations declare (FaultContract in Reference.cs).
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.selnevel.com/Service/CDS/Exceptions/")]
    public partial class TransactionException {
    }

    /// <summary>
    /// The result of testCommunicationAsync, raised through testCommunicationCompleted.
    /// </summary>
    public partial class testCommunicationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        public testCommunicationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public communicationResponseType Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((communicationResponseType)(this.results[0]));
            }
        }
    }

    /// <summary>
    /// The result of postVersionInfoAsync, raised through postVersionInfoCompleted.
    /// </summary>
    public partial class postVersionInfoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        public postVersionInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public responseType Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((responseType)(this.results[0]));
            }
        }
    }

    /// <summary>
    /// The result of getDeliveryInfoAsync, raised through getDeliveryInfoCompleted.
    /// </summary>
    public partial class getDeliveryInfoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        public getDeliveryInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public deliveryInfoResponseType Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((deliveryInfoResponseType)(this.results[0]));
            }
        }
    }

    /// <summary>
    /// The result of confirmReservationAsync, raised through confirmReservationCompleted.
    /// </summary>
    public partial class confirmReservationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        public confirmReservationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public reservationResponseType Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((reservationResponseType)(this.results[0]));
            }
        }
    }

    /// <summary>
    /// The result of getFirmDownloadInfoAsync, raised through getFirmDownloadInfoCompleted.
    /// </summary>
    public partial class getFirmDownloadInfoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        public getFirmDownloadInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public firmDownloadInfoResponseType Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((firmDownloadInfoResponseType)(this.results[0]));
            }
        }
    }

    /// <summary>
    /// The result of postDownloadEndAsync, raised through postDownloadEndCompleted.
    /// </summary>
    public partial class postDownloadEndCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        public postDownloadEndCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public responseType Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((responseType)(this.results[0]));
            }
        }
    }

    /// <summary>
    /// The result of postUpdateStartAsync, raised through postUpdateStartCompleted.
    /// </summary>
    public partial class postUpdateStartCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        public postUpdateStartCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public responseType Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((responseType)(this.results[0]));
            }
        }
    }

    /// <summary>
    /// The result of postUpdateEndAsync, raised through postUpdateEndCompleted.
    /// </summary>
    public partial class postUpdateEndCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        public postUpdateEndCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public responseType Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((responseType)(this.results[0]));
            }
        }
    }

    /// <summary>
    /// The result of postErrorInfoAsync, raised through postErrorInfoCompleted.
    /// </summary>
    public partial class postErrorInfoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        public postErrorInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public responseType Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((responseType)(this.results[0]));
            }
        }
    }

    /// <summary>
    /// The result of getDeviceVersionInfoAsync, raised through getDeviceVersionInfoCompleted.
    /// </summary>
    public partial class getDeviceVersionInfoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        public getDeviceVersionInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public deviceVersionInfoResponseType Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((deviceVersionInfoResponseType)(this.results[0]));
            }
        }
    }

    /// <summary>
    /// The result of getDeliveryStatusInfoAsync, raised through getDeliveryStatusInfoCompleted.
    /// </summary>
    public partial class getDeliveryStatusInfoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        public getDeliveryStatusInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public deliveryStatusInfoResponseType Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((deliveryStatusInfoResponseType)(this.results[0]));
            }
        }
    }
}
