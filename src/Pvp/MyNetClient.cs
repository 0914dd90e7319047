/*
 * Queues outgoing packets for a network client and dispatches incoming ones in batches.
 * Network-side overrides add received packets to a locked list and take outgoing ones from a
 * locked queue, which can be throttled to simulate a slow link. Each Update drains the list and
 * routes packets in a fixed order: error packets go to the matching request's error handler or the
 * Error event, then the mailbox sees the rest, then success handlers matched by request number,
 * then packet handlers, then mail-event handlers. NetSendPacket gives each packet an increasing
 * request number and records any callbacks for it, and entries left unanswered for 60 seconds get
 * their no-response callback. A disconnect clears the queues, the pending callbacks and the
 * request counter.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using netshared;

namespace Pvp {
	public class MyNetClient : NetClientBase {

		/// <summary>
		/// The mailbox holds a back-reference to this client, which is set here and set again after
		/// deserialization.
		/// </summary>
		private PvpMailBox mailBox;

		public MyNetClient() : base(new PvpLogger()) {
			mailBox = new PvpMailBox();
			mailBox.NetClient = this;
		}

		/// <summary>
		/// Reused buffer for the packets taken out of inPackets during one Update, so the network
		/// side can keep adding to inPackets meanwhile; each pass removes the packets it consumes.
		/// </summary>
		private readonly List<UserPacket> updateInPacketsCopy = new List<UserPacket>();

		public event Action<PlayerId, string, string> ConnectedEvent;

		public event Action<SystemMessage> Error;

		public event Action Disconnect;

		public event PrizeHandler HandlePrize;

		/// <summary>
		/// True only while at least one listener is subscribed, so ClaimPrize would reach someone.
		/// </summary>
		public bool IsClaimablePrize{ get { return HandlePrize != null; }}

		public void ClaimPrize(PrizeUnit e) {
			if(HandlePrize != null){
				HandlePrize(this, e);
			}
		}

		/// <summary>
		/// When true, GetNextPacketToSend releases at most one packet per random delay drawn from
		/// SlowConnectSendPacketDelayRange.
		/// </summary>
		public bool IsSlowConnectSimulationEnabled { get; set; }

		public RandomRange SlowConnectSendPacketDelayRange { get; set; }

		/// <summary>
		/// Each call handles every packet received since the previous call: first timeouts, then
		/// errors, then mail, then replies and handlers.
		/// </summary>
		public void Update() {
			var now = DateTime.UtcNow;

			// Старые response handlers записали о ожидании ответа — удаляем.
			if(nextResponseHandlersCleanDateTime <= now) {
				// The sweep runs at most every 20 s, and the field starts at DateTime.MinValue, so
				// the first Update sweeps; an entry older than 60 s can therefore linger up to
				// about 20 s more before its timeout fires.
				for(int i = 0; i < responseHandlers.Count; ++i) {
					var h = responseHandlers[i];
					var deltaTime = now - h.StartWait;

					if(deltaTime.TotalSeconds >= 60.0) {
						if(h.NoResponceHandler != null) {
							try {
								// Packet is kept only when a no-response callback was given, so it
								// is set whenever this runs.
								h.NoResponceHandler(h.Packet);
							}
							catch(Exception e) {
								log.Error(e);
							}
						}

						responseHandlers.RemoveAt(i);
						// Step back so the element shifted into slot i is not skipped.
						--i;
					}
				}

				nextResponseHandlersCleanDateTime = now + TimeSpan.FromSeconds(20.0);
			}

			updateInPacketsCopy.Clear();

			// Swaps under the same lock as HandlePacket, so a packet arriving mid-Update waits for
			// the next call rather than being lost or handled twice.
			lock(inPackets) {
				updateInPacketsCopy.AddRange(inPackets);
				inPackets.Clear();
			}

			// Проверяем, нет ли сообщений об ошибках а также событий по конкретным пакетам
			for(int i = 0; i < updateInPacketsCopy.Count; ++i) {
				// Every GameErrorPacket is consumed and removed in this pass, so later passes see
				// only non-error packets.
				var errorPacket = updateInPacketsCopy[i] as GameErrorPacket;

				if(errorPacket == null) {
					continue;
				}

				bool handlerFoundAndCalled = false;

				// Numbers handed out by NetSendPacket are positive, so 0 or less means the packet
				// answers no tracked request.
				if(errorPacket.RequestNum > 0) {
					int errorHandlerIdx = responseHandlers.FindIndex(a => a.RequestNum == errorPacket.RequestNum);

					if(errorHandlerIdx >= 0 && responseHandlers[errorHandlerIdx].ErrorHandler != null) {
						try {
							responseHandlers[errorHandlerIdx].ErrorHandler(errorPacket.SysMessage);
						}
						catch(Exception e) {
							log.Error(e);
						}

						handlerFoundAndCalled = true;
					}

					// The entry is dropped even without an error handler, so no success or timeout
					// callback fires later for that request.
					if(errorHandlerIdx >= 0) {
						responseHandlers.RemoveAt(errorHandlerIdx);
					}
				}

				// The Error event is the fallback for errors that reached no request-specific
				// handler.
				if(!handlerFoundAndCalled && Error != null) {
					try {
						Error(errorPacket.SysMessage);
					}
					catch(Exception e) {
						log.Error(e);
					}
				}

				updateInPacketsCopy.RemoveAt(i);
				--i;
			}

			// Проверяем наличие новых сообщений в игре и удаляем полученные нотификации
			mailBox.CheckMail(updateInPacketsCopy);

			// Удаляем пакеты на которые есть обработчики ответов
			// А пакеты, на которые есть обработчики, вызываем
			for(int i = 0; i < updateInPacketsCopy.Count; ++i) {
				// A reply to a tracked request goes only to its success handler; if the entry had
				// no success handler it is discarded and the packet falls through to the general
				// handlers.
				var packet = updateInPacketsCopy[i];
				if(packet.RequestNum > 0) {
					int successHandlerIdx = responseHandlers.FindIndex(a => a.RequestNum == packet.RequestNum);

					if(successHandlerIdx >= 0 && responseHandlers[successHandlerIdx].SuccessHandler != null) {
						try {
							responseHandlers[successHandlerIdx].SuccessHandler(packet);
						}
						catch(Exception e) {
							log.Error(e);
						}

						responseHandlers.RemoveAt(successHandlerIdx);
						continue;
					}

					if(successHandlerIdx >= 0) {
						responseHandlers.RemoveAt(successHandlerIdx);
					}
				}

				bool handledByPacketHandler = false;

				// Handlers are tried in registration order and only the first whose filter matches
				// gets the packet; a filter that throws counts as no match.
				for(int j = 0; j < handlers.Count; ++j) {
					var h = handlers[j];
					bool success = false;

					try {
						success = h.Filter(packet);
					}
					catch(Exception e) {
						log.Error(e);
					}

					if(success) {
						try {
							h.Callback(packet);
						}
						catch(Exception e) {
							log.Error(e);
						}

						if(h.IsOneTime) {
							handlers.RemoveAt(j);
							--j;
						}
						
						handledByPacketHandler = true;
						break;
					}
				}

				if(handledByPacketHandler) {
					continue;
				}

				// Notification packets that no packet handler took are offered to mail-event
				// handlers registered with IsHandlingFromPacketsToo, and only the first match
				// runs.
				var notificationPacket = packet as NotificationPacket;
				if(notificationPacket != null) {
					for(int j = 0; j < mailEventHandlers.Count; ++j) {
						var h = mailEventHandlers[j];
						if(!h.IsHandlingFromPacketsToo || !h.Filter(notificationPacket.Event)) {
							continue;
						}

						try {
							h.Callback(notificationPacket.Event);
						}
						catch(Exception e) {
							log.Error(e);
						}
						
						if(h.IsOneTime) {
							mailEventHandlers.RemoveAt(j);
							--j;
						}

						break;
					}
				}
			}
		}


		private readonly List<PacketHandler> handlers = new List<PacketHandler>();
		private readonly List<MailEventHandler> mailEventHandlers = new List<MailEventHandler>();

		/// <summary>
		/// The error flag of Obsolete makes any call to these methods a compile error; the generic
		/// methods below register the same handler kinds.
		/// </summary>
		[Obsolete("heresy", true)]
		public void NetReceiveOnePacket(Predicate<UserPacket> predicate, Action<UserPacket> callback) {
			handlers.Add(new PacketHandler {
				Filter = predicate,
				Callback = callback,
				IsOneTime = true
			});
		}

		[Obsolete("heresy", true)]
		public void NetReceiveOneEvent(Predicate<EventPacket> predicate, Action<EventPacket> callback) {
			handlers.Add(new PacketHandler {
				Filter = up => up is NotificationPacket && predicate(((NotificationPacket) up).Event),
				Callback = up => callback(((NotificationPacket) up).Event),
				IsOneTime = true
			});
		}

		[Obsolete("heresy", true)]
		public void NetReceiveEvents(Predicate<EventPacket> predicate, Action<EventPacket> callback) {
			handlers.Add(new PacketHandler {
				Filter = up => up is NotificationPacket && predicate(((NotificationPacket) up).Event),
				Callback = up => callback(((NotificationPacket) up).Event),
			});
		}

		[Obsolete("heresy", true)]
		public void NetReceiveOneEventFromPacketsOrMail(Predicate<EventPacket> predicate, Action<EventPacket> callback) {
			mailEventHandlers.Add(new MailEventHandler {
				Filter = predicate,
				Callback = callback,
				IsOneTime = true,
				IsHandlingFromPacketsToo = true
			});
		}

		[Obsolete("heresy", true)]
		public void NetReceiveEventsFromMail(Predicate<EventPacket> predicate, Action<EventPacket> callback) {
			mailEventHandlers.Add(new MailEventHandler {
				Filter = predicate,
				Callback = callback
			});
		}
		#region common
		/// <summary>
		/// The packet is enqueued before RequestNum is set, but both happen under the outPackets
		/// lock that GetNextPacketToSend also takes, so it is never sent unnumbered. Numbering
		/// starts at 2 after construction and at 1 after a disconnect. A tracking entry exists only
		/// if some callback is given, and the packet is kept only for the no-response callback,
		/// which receives it cast back to T.
		/// </summary>
		public void NetSendPacket<T>(T packet, Action<SystemMessage> errorResponseHandler = null, Action<UserPacket> successResponseHandler = null, Action<T> noResponseHandler = null) where T : UserPacket {
			lock(outPackets) {
				outPackets.Enqueue(packet);
				currentRequestNumber += 1;
				packet.RequestNum = currentRequestNumber;

				if(errorResponseHandler != null || successResponseHandler != null || noResponseHandler != null) {
					responseHandlers.Add(new ResponseHandler {
						ErrorHandler = errorResponseHandler,
						SuccessHandler = successResponseHandler,
						NoResponceHandler = noResponseHandler != null
							? (p => noResponseHandler((T) p))
							: (Action<UserPacket>) null,
						RequestNum = currentRequestNumber,
						StartWait = DateTime.UtcNow,
						Packet = noResponseHandler != null ? packet : null
					});
				}

			}
		}

		/// <summary>
		/// Persistent handler for T events arriving by mail, or in notification packets that no
		/// packet handler took.
		/// </summary>
		public void NetReceiveEventFromPacketsOrMail<T>(Action<T> callback) where T : EventPacket {
			mailEventHandlers.Add(new MailEventHandler {
				Filter = e => e is T,
				Callback = e => callback((T) e),
				IsHandlingFromPacketsToo = true
			});
		}

		/// <summary>
		/// Persistent packet handler; because it lives in handlers, it takes matching notification
		/// packets ahead of any mail-event handler.
		/// </summary>
		public void NetReceiveEvent<T>(Action<T> callback) where T : EventPacket {
			handlers.Add(new PacketHandler {
				Filter = up => up is NotificationPacket && ((NotificationPacket) up).Event is T,
				Callback = up => callback((T) (((NotificationPacket) up).Event))
			});
		}

		public void NetReceivePacket<T>(UserPacketHandler<T> handler) where T : UserPacket {
			handlers.Add(new PacketHandler {
				Filter = p => p is T,
				Callback = p => handler((T) p)
			});
		}
		#endregion

		/// <summary>
		/// IsHandlingFromPacketsToo stays false, so Update never passes notification packets to
		/// this handler.
		/// </summary>
		public void NetReceiveEventFromMail<T>(Action<T> callback) where T : EventPacket {
			mailEventHandlers.Add(new MailEventHandler {
				Filter = ev => ev is T,
				Callback = e => callback((T) e)
			});
		}

		/// <summary>
		/// Unlike Update's dispatch, every matching handler runs here, not just the first; one-time
		/// handlers are removed after their call.
		/// </summary>
		public void CheckEventFromMailOnHandlers(EventPacket p) {
			for(int i = 0; i < mailEventHandlers.Count; ++i) {
				var h = mailEventHandlers[i];
				if(!h.Filter(p)) {
					continue;
				}

				try {
					h.Callback(p);
				}
				catch(Exception e) {
					log.Error(e);
				}

				if(h.IsOneTime) {
					mailEventHandlers.RemoveAt(i);
					--i;
				}
			}
		}

		/// <summary>
		/// Only buffers the packet under the lock; all dispatch happens in Update.
		/// </summary>
		protected override void HandlePacket(UserPacket packet) {
			lock(inPackets) {
				if(packet is NotificationPacket) {
					Log.Print("Pvp>>> got notification packet: " + ((NotificationPacket)packet).Event.GetType());
				}
				inPackets.Add(packet);
			}
		}

		/// <summary>
		/// Returns null when nothing may be sent yet. With simulation on, a packet goes out once
		/// the deadline has passed and the next deadline becomes now plus Min + r·(Max−Min), for
		/// example Min 0.5, Max 1.5, r 0.25 gives 0.75 s. The deadline starts at float.MinValue, so
		/// the first packet is sent at once.
		/// </summary>
		protected override UserPacket GetNextPacketToSend() {
			lock(outPackets) {
				if(outPackets.Count == 0) {
					return null;
				}

				if(!IsSlowConnectSimulationEnabled) {
					return outPackets.Dequeue();
				}

				if(Useful.ThreadSafeRealtimeSinceStartup > slowConnectionNextPacketSend) {
					slowConnectionNextPacketSend = Useful.ThreadSafeRealtimeSinceStartup +
					                               (float)(Useful.ThreadSafeRNG.NextDouble() * (SlowConnectSendPacketDelayRange.Max - SlowConnectSendPacketDelayRange.Min) +
					                                       SlowConnectSendPacketDelayRange.Min);
					return outPackets.Dequeue();
				}

				return null;
			}
		}

		protected override int GetPendingPacketsCount() {
			lock(outPackets) {
				return outPackets.Count;
			}
		}

		/// <summary>
		/// Base handling runs first; the event and the mailbox request are then run through
		/// ExecuteInMainThread.
		/// </summary>
		protected override void OnConnected(PlayerId playerId, string sessionId, string msg) {
			base.OnConnected(playerId, sessionId, msg);

			ExecuteInMainThread(() => {
				if(ConnectedEvent != null) {
					ConnectedEvent(playerId, sessionId, msg);
				}
				
				mailBox.SendRequestForNewMessages();
			});
		}

		/// <summary>
		/// The queues are cleared at once under their locks; the buffer, the pending callbacks and
		/// the counter are reset through ExecuteInMainThread, and pending no-response callbacks are
		/// discarded without being called.
		/// </summary>
		protected override void OnDisconnected() {
			base.OnDisconnected();

			lock(inPackets) {
				inPackets.Clear();
			}

			lock(outPackets) {
				outPackets.Clear();
			}

			ExecuteInMainThread(() => {
				updateInPacketsCopy.Clear();
				responseHandlers.Clear();
				currentRequestNumber = 0;

				if (Disconnect != null) {
					Disconnect();
				}
			});
		}

		private DateTime nextResponseHandlersCleanDateTime;

		private int currentRequestNumber = 1;

		private float slowConnectionNextPacketSend = float.MinValue;

		private readonly Queue<UserPacket> outPackets = new Queue<UserPacket>();

		private readonly List<UserPacket> inPackets = new List<UserPacket>();

		/// <summary>
		/// With restart, StartClient runs after a 3 s wait scheduled through Async.
		/// </summary>
		public void SimulateDisconnect(bool restart) {
			Shutdown();

			if(restart) {
				new Async().Wait(3.0f).Do(StartClient).Run();
			}
		}




		private class PacketHandler {
			public Predicate<UserPacket> Filter;
			public Action<UserPacket> Callback;
			public bool IsOneTime;
		}

		private class MailEventHandler {
			public Predicate<EventPacket> Filter;
			public Action<EventPacket> Callback;
			public bool IsOneTime;
			public bool IsHandlingFromPacketsToo;
		}

		private class PacketToReliablyDeliver {
			public UserPacket Packet;
			public Pointer<bool> IsDeliveredSwitch;
		}

		private readonly List<ResponseHandler> responseHandlers = new List<ResponseHandler>();

		private class ResponseHandler {
			public Action<SystemMessage> ErrorHandler;
			public Action<UserPacket> SuccessHandler;
			public Action<UserPacket> NoResponceHandler;

			public DateTime StartWait;
			public int RequestNum;

			public UserPacket Packet;
		}

		public delegate void PrizeHandler(MyNetClient client, PrizeUnit e);

		/// <summary>
		/// Restores the mailbox's link to this client after deserialization.
		/// </summary>
		[OnDeserialized]
		private void OnDeserialized(StreamingContext context) {
			mailBox.NetClient = this;
		}

		private void ExecuteInMainThread(Action action) {
			new Async().Do(action).Run();
		}
	}
}
