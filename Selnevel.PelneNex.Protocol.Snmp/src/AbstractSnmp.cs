/*
 * Sends SNMP messages and turns the replies back into messages. Each send serializes an
 * ISnmpMessage with ToByteArray, hands the bytes to a Unicast or Broadcast transport aimed at
 * Constants.SNMP_PORT from Constants.DEFAULT_SOURCE_PORT, and parses each raw reply with
 * SnmpMessageFactory. Bad arguments throw, but transport and parse failures are absorbed: unicast
 * returns null, and broadcast drops the failing reply or returns an empty list. The callback
 * overload of sendBroadcast stores the caller's delegate in m_internalCallback and registers
 * broadcastCallback with the transport. That field must therefore be set before the transport
 * starts.
 */
using System;
using System.Net;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Snmp.Message;
using Selnevel.PelneNex.Protocol.Snmp.Message.Factory;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Communication;

namespace Selnevel.PelneNex.Protocol.Snmp
{
	/// <summary>
	/// SNMP通信ベース抽象クラス
	/// </summary>
	public abstract class AbstractSnmp
	{
		/// <summary>
		/// ブロードキャスト受信コールバック
		/// </summary>
		/// <param name="i_ipAddress">応答元IPアドレス</param>
		/// <param name="i_snmpMessage">受信SNMPメッセージ</param>
		protected delegate void BroadcastCallback(IPAddress i_ipAddress, ISnmpMessage i_snmpMessage);

		/// <summary>ユーザコールバック</summary>
		protected BroadcastCallback m_internalCallback = null;

		/// <summary>
		/// ユニキャストSNMP送信処理を実行する
		/// </summary>
		/// <param name="i_dstIpAddress">送信宛先IPアドレス</param>
		/// <param name="i_message">送信SNMPメッセージ</param>
		/// <param name="i_timeoutMillisec">送信タイムアウト(ミリ秒)</param>
		/// <param name="i_maxRetry">最大リトライ数</param>
		/// <returns>送信結果</returns>
		/// <remarks>
		/// 送信タイムアウトは、送信を試みてから応答の受信タイムアウトが経過するまでの時間。<br></br>
		/// 例えば送信タイムアウト=3000msの場合、送信開始から3000ms以内に応答を受信できない場合タイムアウトとなる。<br></br>
		/// (※リトライがなかったと仮定した場合)<br></br>
		/// 上記で送信に失敗した場合、i_maxRetry回まで送信をリトライする。<br></br>
		/// </remarks>
		/// <exception cref="System.ArgumentNullException">引数に' null 'が渡された場合</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">引数の値が不正な場合</exception>
		protected	ISnmpMessage sendUnicast(IPAddress i_dstIpAddress, ISnmpMessage i_message, int i_timeoutMillisec, int i_maxRetry)
		{
			// These checks run before the try block, so their exceptions reach the caller. A retry
			// count of 0 passes the check; only negative counts are rejected.
			if (i_dstIpAddress == null)
			{
				throw new ArgumentNullException();
			}
			if (i_message == null)
			{
				throw new ArgumentNullException();
			}
			if (i_maxRetry < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			// This runs outside the try, so an exception from ToByteArray propagates instead of
			// becoming a null result.
			byte[] sendByte = i_message.ToByteArray();
			ISnmpMessage sendResult;
			try
			{

				// A new transport is created for every call. The timeout and retry count are
				// handed to it, so any retrying happens inside SendMessage and not in this method.
				Unicast unicast = new Unicast();
				//送信処理でエラーが出た場合、リトライは無し
				byte[] receiveByte = unicast.SendMessage(Constants.DEFAULT_SOURCE_PORT, Constants.SNMP_PORT, i_dstIpAddress, sendByte, i_timeoutMillisec, i_maxRetry);
				// A null reply and a zero-length reply are both treated as no answer. The catch
				// below also yields null, so a null result does not tell these cases apart from a
				// failed send or a bad reply.
				if (receiveByte == null)
				{
					sendResult = null;
				}
				else if (receiveByte.Length == 0)
				{
					sendResult = null;
				}
				else
				{
					// Parsing happens inside the try, so a malformed reply lands in the catch and
					// also gives null.
					sendResult = new SnmpMessageFactory().Create(receiveByte);
				}

			}
			catch
			{
				// Every exception from the transport or the factory ends here, so from this point
				// on the method returns instead of throwing.
				sendResult = null;
			}
			return sendResult;
		}

		/// <summary>
		/// ブロードキャストSNMP送信処理を実行する
		/// </summary>
		/// <param name="i_dstGroupAddress">送信グループIPアドレス</param>
		/// <param name="i_message">送信SNMPメッセージ</param>
		/// <param name="i_timeoutMillisec">送信タイムアウト(ミリ秒)</param>
		/// <returns>送信結果</returns>
		/// <exception cref="System.ArgumentNullException">引数に' null 'が渡された場合</exception>
		protected List<KeyValuePair<IPAddress, ISnmpMessage>> sendBroadcast(IPAddress i_dstGroupAddress, ISnmpMessage i_message, int i_timeoutMillisec)
		{
			// Both arguments are checked before anything is sent; a null throws
			// ArgumentNullException to the caller.
			if (i_dstGroupAddress == null)
			{
				throw new ArgumentNullException();
			}
			if (i_message == null)
			{
				throw new ArgumentNullException();
			}
			// The list starts empty and only gains successfully parsed replies, so the caller
			// always gets a list and never null.
			List<KeyValuePair<IPAddress, ISnmpMessage>> responseList = new List<KeyValuePair<IPAddress, ISnmpMessage>>();
			byte[] sendMessageByte = i_message.ToByteArray();
			Broadcast broadcast = new Broadcast();
			List<KeyValuePair<IPAddress, byte[]>> receiveResponseList;
			try
			{
				receiveResponseList = broadcast.SendMessage(Constants.DEFAULT_SOURCE_PORT, Constants.SNMP_PORT, i_dstGroupAddress, sendMessageByte, i_timeoutMillisec);
			}
			catch
			{
				// A failed send is reported as zero replies rather than as an exception.
				receiveResponseList = new List<KeyValuePair<IPAddress, byte[]>>();
			}
			// One factory instance is reused for every reply in the loop.
			ISnmpMessageFactory snmpMessageFactory = new SnmpMessageFactory();
			// Each reply is handled on its own. A null or empty payload is skipped, and a parse
			// failure drops only that entry through continue, so other replies are kept. Order
			// follows the transport's list, and the same address can appear more than once because
			// entries are not merged.
			foreach (KeyValuePair<IPAddress, byte[]> receiveResponse in receiveResponseList)
			{
				try
				{
					if (receiveResponse.Value != null && receiveResponse.Value.Length != 0)
					{
						ISnmpMessage receiveMessage = snmpMessageFactory.Create(receiveResponse.Value);
						responseList.Add(new KeyValuePair<IPAddress, ISnmpMessage>(receiveResponse.Key, receiveMessage));
					}
				}
				catch
				{
					continue;
				}
			}
			return responseList;
		}
		
		/// <summary>
		/// ブロードキャストSNMP送信処理を実行する
		/// </summary>
		/// <param name="i_dstGroupAddress">送信グループIPアドレス</param>
		/// <param name="i_message">送信SNMPメッセージ</param>
		/// <param name="i_timeoutMillisec">送信タイムアウト(ミリ秒)</param>
		/// <param name="i_callback">受信コールバック</param>
		/// <returns>送信結果</returns>
		/// <remarks>
		/// コールバックを指定された場合は、受信するたびにi_callbackが実行される。<br></br>
		/// この場合、必ず戻り値は「要素数0」のコレクションが返却される。
		/// </remarks>
		/// <exception cref="System.ArgumentNullException">引数に' null 'が渡された場合</exception>
		protected List<KeyValuePair<IPAddress, ISnmpMessage>> sendBroadcast(IPAddress i_dstGroupAddress, ISnmpMessage i_message, int i_timeoutMillisec, BroadcastCallback i_callback)
		{
			if (i_dstGroupAddress == null)
			{
				throw new ArgumentNullException();
			}
			if (i_message == null)
			{
				throw new ArgumentNullException();
			}
			// The callback must be non-null here, unlike the overload without one.
			if (i_callback == null)
			{
				throw new ArgumentNullException();
			}
			// The delegate is stored before the transport starts, because broadcastCallback reads
			// this field for every reply it forwards. The field keeps this delegate after the call
			// returns until the next call of this overload replaces it.
			this.m_internalCallback = i_callback;

			List<KeyValuePair<IPAddress, ISnmpMessage>> responseList = new List<KeyValuePair<IPAddress, ISnmpMessage>>();
			byte[] sendMessageByte = i_message.ToByteArray();
			Broadcast broadcast = new Broadcast();
			List<KeyValuePair<IPAddress, byte[]>> receiveResponseList;
			try
			{
				// broadcastCallback is handed to the transport as its per-reply hook; it parses
				// the raw bytes and passes the message on to the stored delegate.
				receiveResponseList = broadcast.SendMessage(Constants.DEFAULT_SOURCE_PORT, Constants.SNMP_PORT, i_dstGroupAddress, sendMessageByte, i_timeoutMillisec, new Broadcast.Callback(broadcastCallback));
			}
			catch
			{
				receiveResponseList = new List<KeyValuePair<IPAddress, byte[]>>();
			}
			ISnmpMessageFactory snmpMessageFactory = new SnmpMessageFactory();
			// The transport's returned list gets the same per-reply parsing as in the overload
			// without a callback.
			foreach (KeyValuePair<IPAddress, byte[]> receiveResponse in receiveResponseList)
			{
				try
				{
					if (receiveResponse.Value != null && receiveResponse.Value.Length != 0)
					{
						ISnmpMessage receiveMessage = snmpMessageFactory.Create(receiveResponse.Value);
						responseList.Add(new KeyValuePair<IPAddress, ISnmpMessage>(receiveResponse.Key, receiveMessage));
					}
				}
				catch
				{
					continue;
				}
			}
			return responseList;
		}

		/// <summary>
		/// ブロードキャストSNMP受信コールバック
		/// </summary>
		/// <param name="i_ipAddress">受信SNMP応答送信元IPアドレス</param>
		/// <param name="i_receivedBytes">受信SNMP応答Byte配列</param>
		/// <remarks>Broadcastクラス側で本コールバックを使用</remarks>
		private void broadcastCallback(IPAddress i_ipAddress, byte[] i_receivedBytes)
		{
			// Nothing happens when the bytes are null or no delegate has been stored.
			if (i_receivedBytes != null && this.m_internalCallback != null)
			{
				// A new factory is created for each reply this hook receives.
				ISnmpMessageFactory snmpMessageFactory = new SnmpMessageFactory();
				try
				{
					if (i_receivedBytes != null && i_receivedBytes.Length != 0)
					{
						// Parsing and the user callback share one try, so neither a malformed
						// reply nor an exception thrown by the user's delegate propagates back
						// into the transport.
						ISnmpMessage receiveMessage = snmpMessageFactory.Create(i_receivedBytes);
						m_internalCallback.Invoke(i_ipAddress, receiveMessage);
					}
				}
				catch
				{
					return;
				}
			}
		}
	}
}
