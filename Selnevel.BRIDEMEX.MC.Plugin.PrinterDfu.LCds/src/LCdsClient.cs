/*
 * Wraps a SOAP service so each public method makes one remote call on a client of its own, built
 * over a default BasicHttpBinding aimed at the stored URL. On success the client is closed. On any
 * exception it is aborted and the exception is rethrown. The async variants turn the generated
 * client's event-based pattern into a Task through TransformCallbackAsync. The URL is the only
 * state shared between calls.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.ServiceModel;

    using LCds;
    using System.ComponentModel;

    public class LCdsClient {
        /// <summary>
        /// Endpoint address passed to every client this class creates; it is not parsed until the
        /// first call builds an EndpointAddress.
        /// </summary>
        private readonly string Url;

        public LCdsClient(string url) {
            this.Url = url;
        }

        /// <summary>
        /// Builds a new client per call, so clients are never shared between operations and no
        /// client outlives the method that made it.
        /// </summary>
        private CdsServiceSoapClient CreateCdsServiceSoapClient() {
            var basicHttpBinding = new BasicHttpBinding();
            var endpointAddress = new EndpointAddress(this.Url);
            return new CdsServiceSoapClient(basicHttpBinding, endpointAddress);
        }
        /// <summary>
        /// Close stays inside the try, so if Close itself throws the client is still aborted; Abort
        /// rather than Close is used on failure because a faulted channel can throw from Close, and
        /// throw; keeps the original stack trace.
        /// </summary>
        public communicationResponseType TestCommunication(string serialNumber, bool httpsEnabled) {
            var client = this.CreateCdsServiceSoapClient();
            try {
                var result = client.testCommunication(serialNumber, httpsEnabled);
                client.Close();
                return result;
            }
            catch (Exception) {
                client.Abort();
                throw;
            }
        }

        /// <summary>
        /// The completion handler is attached before the call starts, so a fast completion cannot
        /// be missed; ConfigureAwait(false) lets Close run without returning to the caller's
        /// synchronization context.
        /// </summary>
        public async Task<communicationResponseType> TestCommunicationAsync(string serialNumber, bool httpsEnabled) {
            var client = this.CreateCdsServiceSoapClient();
            try {
                var result = await TransformCallbackAsync<testCommunicationCompletedEventArgs, communicationResponseType>(
                    h => { client.testCommunicationCompleted += new EventHandler<testCommunicationCompletedEventArgs>(h); },
                    s => { client.testCommunicationAsync(serialNumber, httpsEnabled, s); },
                    e => e.Result,
                    h => { client.testCommunicationCompleted -= new EventHandler<testCommunicationCompletedEventArgs>(h); }
                ).ConfigureAwait(false);
                client.Close();
                return result;
            }
            catch (Exception) {
                client.Abort();
                throw;
            }
        }

        public deviceVersionInfoResponseType GetDeviceVersionInfo(IEnumerable<string> serialNumberList) {
            var client = this.CreateCdsServiceSoapClient();
            try {
                // A null list throws from ToArray before any request is sent; the catch still
                // aborts the unused client.
                var result = client.getDeviceVersionInfo(serialNumberList.ToArray());
                client.Close();
                return result;
            }
            catch (Exception) {
                client.Abort();
                throw;
            }
        }

        public async Task<deviceVersionInfoResponseType> GetDeviceVersionInfoAsync(IEnumerable<string> serialNumberList) {
            var client = this.CreateCdsServiceSoapClient();
            try {
                var result = await TransformCallbackAsync<getDeviceVersionInfoCompletedEventArgs, deviceVersionInfoResponseType>(
                    h => { client.getDeviceVersionInfoCompleted += new EventHandler<getDeviceVersionInfoCompletedEventArgs>(h); },
                    s => { client.getDeviceVersionInfoAsync(serialNumberList.ToArray(), s); },
                    e => e.Result,
                    h => { client.getDeviceVersionInfoCompleted -= new EventHandler<getDeviceVersionInfoCompletedEventArgs>(h); }
                ).ConfigureAwait(false);
                client.Close();
                return result;
            }
            catch (Exception) {
                client.Abort();
                throw;
            }
        }

        public deliveryStatusInfoResponseType GetDeliveryStatusInfo(deliveryStatusInfoRequestType deliveryStatusInfoRequest) {
            var client = this.CreateCdsServiceSoapClient();
            try {
                var result = client.getDeliveryStatusInfo(deliveryStatusInfoRequest);
                client.Close();
                return result;
            }
            catch (Exception) {
                client.Abort();
                throw;
            }
        }

        public async Task<deliveryStatusInfoResponseType> GetDeliveryStatusInfoAsync(deliveryStatusInfoRequestType deliveryStatusInfoRequest) {
            var client = this.CreateCdsServiceSoapClient();
            try {
                var result = await TransformCallbackAsync<getDeliveryStatusInfoCompletedEventArgs, deliveryStatusInfoResponseType>(
                    h => { client.getDeliveryStatusInfoCompleted += new EventHandler<getDeliveryStatusInfoCompletedEventArgs>(h); },
                    s => { client.getDeliveryStatusInfoAsync(deliveryStatusInfoRequest, s); },
                    e => e.Result,
                    h => { client.getDeliveryStatusInfoCompleted -= new EventHandler<getDeliveryStatusInfoCompletedEventArgs>(h); }
                ).ConfigureAwait(false);
                client.Close();
                return result;
            }
            catch (Exception) {
                client.Abort();
                throw;
            }
        }

        /// <summary>
        /// Generic adapter: adder subscribes a handler, caller starts the operation with the
        /// TaskCompletionSource as user state, getter reads the result, and remover unsubscribes.
        /// </summary>
        private Task<T> TransformCallbackAsync<A, T>(
            Action<Action<object, A>> adder,
            Action<object> caller,
            Func<A, T> getter,
            Action<Action<object, A>> remover
            ) where A : AsyncCompletedEventArgs {
            var tcs = new TaskCompletionSource<T>();
            try {
                Action<object, A> h = null;
                h = (s, e) => {
                    // Reference comparison on user state makes the handler ignore completions of
                    // other calls raised through the same event.
                    if (e.UserState == tcs) {
                        // Unsubscribes before completing the task, so the handler acts at most
                        // once.
                        remover(h);

                        // Error is checked before Cancelled, and getter is reached only when
                        // neither holds, because reading Result on failed or cancelled arguments
                        // throws.
                        if (e.Error != null)
                            tcs.TrySetException(e.Error);
                        else if (e.Cancelled)
                            tcs.TrySetCanceled();
                        else
                            tcs.TrySetResult(getter(e));
                    }
                };
                adder(h);
                caller(tcs);
            }
            catch (Exception exception) {
                // A synchronous throw from adder or caller becomes a faulted task instead of
                // escaping the method.
                tcs.TrySetException(exception);
            }
            return tcs.Task;
        }
    }
}
