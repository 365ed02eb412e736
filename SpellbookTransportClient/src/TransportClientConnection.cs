using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Spellbook.Transport.Base;
using NUtility.Shared.Logging;


namespace Spellbook.Transport.Client
{
	public class TransportClientConnection<T> : TransportBaseConnection<T> where T : class
	{
		private readonly TransportToGameClientInterface<T> _myGame;
		private readonly int _connectTimeout;

		private readonly EventWaitHandle _eventWait;
		private Thread _connectThread;
		private bool _disposed;

		/**
		 * Constructor
		 * @param {IPAddress}  address       : Address to connect to
		 * @param {number}  port        : Port to connect to
		 * @param {TransportToGameClientInterface} gamei : Handler to report connection events and received data
		 * @param {TransportHeader} receiveHeader : Header used for received messages
		 * @param {TransportHeader} sendHeader : Header used for sent messages
		 * @param {T} state : State passed back to the handler
		 * @param {ISpellbookLogger} logger : Logger for errors
		 * @param {number}  connectTimeout : Timeout in seconds to complete a connection
		 * @param {number}  cache : Buffer size
		 */
		public TransportClientConnection(IPAddress address, int port, TransportToGameClientInterface<T> gamei,
			TransportHeader receiveHeader, TransportHeader sendHeader, T state, ISpellbookLogger logger,
			int connectTimeout = 5, int cache = 4096) :
			base(receiveHeader, sendHeader, cache, 0, logger, state)
		{
			_myGame = gamei;
			// Stored in milliseconds, the unit WaitOne takes; the default of 5 seconds becomes
			// 5000.
			_connectTimeout = connectTimeout * 1000;
			remote = new IPEndPoint(address, port);
			_eventWait = new EventWaitHandle(false, EventResetMode.AutoReset);
		}

		~TransportClientConnection()
		{
			Dispose(false);
		}

		protected override void Dispose(bool disposing)
		{
			if (_disposed)
				return;
			_eventWait.Close();
			_disposed = true;
			base.Dispose(disposing);
		}

		/**
		 * Initiate a connection ot the remote host
		 */
		public void Connect()
		{
			if (_connectThread != null)
				throw new SpellbookTransportInProgressException("Connect already in progress");
			if (IsConnected())
				throw new SpellbookTransportAlreadyConnectedException("Already connected");

			socket = new Socket(remote.AddressFamily, SocketType.Stream, ProtocolType.Tcp)
			{
				NoDelay = true
			};
			// Clearing the value first means a reconnect waits for a fresh one from the server
			// rather than reusing the previous link's.
			SetIV(null);
			_eventWait.Reset();
			_connectThread = new Thread(ThreadFinishConnect);
			stats.numConnectionAttempts++;
			_connectThread.Start();
		}

		private void ThreadFinishConnect()
		{
			try
			{
				// One deadline covers both the TCP connect and the wait for the handshake value,
				// so e.g. a connect taking 1200 ms of 5000 leaves 3800 ms for the handshake.
				DateTime timeout = DateTime.Now.AddMilliseconds(_connectTimeout);

				// Begin connecting to the remote host
				IAsyncResult result = socket.BeginConnect(remote, null, null);
				bool success = result.AsyncWaitHandle.WaitOne(_connectTimeout);

				if (success)
				{
					// Ends the connect, so a refused one throws here and is reported as a failure.
					socket.EndConnect(result);
					StartReceive();
					// If the connect used the whole budget the remainder is zero or negative and
					// the handshake wait is skipped, so the attempt is reported as failed.
					TimeSpan remainingTimeSpan = timeout - DateTime.Now;
					int remainingTimeMs = (int)remainingTimeSpan.TotalMilliseconds;
					if (remainingTimeMs > 0)
						_eventWait.WaitOne(remainingTimeMs);
				}
			}
			catch (Exception e)
			{
				_logger.E(this, nameof(ThreadFinishConnect), e);
			}
			// Cleared before the outcome is reported so a handler calling Connect again from
			// ConnectFailure or Connected is not rejected as in progress.
			_connectThread = null;
			if (fullyConnected && (socket != null))
			{
				try
				{
					local = new IPEndPoint(((IPEndPoint)socket.LocalEndPoint).Address,
						((IPEndPoint)socket.LocalEndPoint).Port);
				}
				catch (Exception socketException)
				{
					_logger.E(this, nameof(ThreadFinishConnect), socketException);
				}
			}
			// Force failure if we aren't fully connected
			try
			{
				// A timeout, an exception or a disconnect during the handshake all end here, and
				// each is counted and reported as one failure.
				if (!fullyConnected)
				{
					stats.numConnectionFailures++;
					InternalDisconnect(false);
					_myGame.ConnectFailure(this, state);
				}
				else
				{
					stats.numConnected++;
					_myGame.Connected(this, state);
				}
			}
			catch (Exception socketException)
			{
				_logger.E(this, nameof(ThreadFinishConnect), socketException);
			}


		}

		protected override void Received(byte[] buffer, int contentLength)
		{
			try
			{
				// Handle Key Exchange
				if (!fullyConnected)
				{
					// Copy out the received IV
					var input = new byte[contentLength];
					Buffer.BlockCopy(buffer, 0, input, 0, contentLength);

					SetIV(input);
					// If we just received an IV, finish the connection process.
					_eventWait.Set();
				}
				else
				{
					_myGame.Received(this, buffer, contentLength, state);
				}
			}
			catch (Exception e)
			{
				_logger.E(this, nameof(Received), e);
			}
		}

		protected override void DisconnectCompleted()
		{
			// Wakes a waiting connect thread early so a disconnect during the handshake fails at
			// once instead of waiting out the deadline.
			if (_connectThread != null)
				_eventWait.Set();
		}

		protected override void DisconnectInterface()
		{
			try
			{
				_myGame.Disconnected(this, state);
			}
			catch (Exception e)
			{
				_logger.E(this, nameof(DisconnectInterface), e);
			}
		}
	}
}
