using System.Collections.Generic;
using netshared;

namespace Pvp {
	class PvpMailBox {

		public MyNetClient NetClient { get; set; }


		/// <summary>
		/// Executing request for new mail messages on server
		/// </summary>
		public void SendRequestForNewMessages() {
			Log.Print("Request for new messages sent...");
			NetClient.NetSendPacket(new MailMessagesRequest() {
				MaxCount = int.MaxValue,
				Flags = MailMessagesRequestFlag.Unread,
			});
		}


		/// <summary>
		/// Checking server packets for new messages notification and new mail packets. 
		/// Resends mail request after notification.
		/// Processes all new messages and send result to server.
		/// Removes all mail and notifications packets from the list.
		/// </summary>
		/// <param name="inPackets"> All packets from server after last mail checkings</param>
		public void CheckMail(List<UserPacket> inPackets) {
			bool gotNewMsgNotification = false;

			// receiving notifications & removing notification packets
			for(int i = 0; i < inPackets.Count; i++) {
				var up = inPackets[i];

				var nup = up as NotificationPacket;

				if(nup == null) {
					continue;
				}

				var newMailEvent = nup.Event as NewMailMessageEvent;

				if(newMailEvent == null) {
					continue;
				}

				gotNewMsgNotification = true;

				inPackets.RemoveAt(i);
				i--;
			}

			// receive new mail and resend packet if necessary
			if(gotNewMsgNotification) {
				// A new-mail notification asks the server again for all unread mail instead of
				// carrying the mail itself.
				SendRequestForNewMessages();
			}

			var allIncomingMessages = new List<MailMessage>();

			// collect all mail messages and remove incoming mail packets
			for(int i = 0; i < inPackets.Count; i++) {
				var up = inPackets[i];

				var mailPacket = up as IncomingMailPackage;

				if(mailPacket == null) {
					continue;
				}

				inPackets.RemoveAt(i);
				i--;

				if(mailPacket.Messages.Count > 0) {
					allIncomingMessages.AddRange(mailPacket.Messages);
				}
			}

			// process all messages and send approvals of receiving
			if(allIncomingMessages.Count > 0) {
				Log.Print("Processing " + allIncomingMessages.Count + " mail messages...");
				
				for(int i = 0; i < allIncomingMessages.Count; i++) {
					var msg = allIncomingMessages[i];

					Log.Print("Processing mail message: " + msg.Body.Msg.MailType + " [" + msg.Id.GetId() + "]");

					// Ids already processed but not yet confirmed are skipped, so redelivered mail
					// is not applied twice. The id set is saved before read confirmations go out,
					// so a crash between the two cannot lose it.
					var processedSuccessfully = !PlayerContext.S.MailMessagesProcessedButNotConfirmedReadOnServer.Contains(msg.Id.GetId()) && ProcessMailMessage(msg);
					if(processedSuccessfully) {
						PlayerContext.S.MailMessagesProcessedButNotConfirmedReadOnServer.Add(msg.Id.GetId());
					}
				}

				PlayerContext.S.SaveToDisk(false);

				// All unconfirmed ids are resent each time, not only the ones new in this batch.
				// Ids are forgotten only when the server confirms them below.
				foreach(var confirmedMailId in PlayerContext.S.MailMessagesProcessedButNotConfirmedReadOnServer) {
					NetClient.NetSendPacket(new MailMessageReadPacket { MailId = new MailMessageId(confirmedMailId) });
				}
			}


			// remove read confirmations from the server and forget the confirmed message ids
			for(int i = 0; i < inPackets.Count; i++) {
				var up = inPackets[i];

				var readPacket = up as MailMessageMarkedReadBySeverPacket;

				if(readPacket == null) {
					continue;
				}

				inPackets.RemoveAt(i);
				i--;

				PlayerContext.S.MailMessagesProcessedButNotConfirmedReadOnServer.Remove(readPacket.MailId.GetId());
			}
		}

		private bool ProcessMailMessage(MailMessage message) {
			var eventMessageBody = message.Body.Msg as EventMessageBody;
			var prizeMessageBody = message.Body.Msg as PrizeMailMessageBody;

			if(eventMessageBody != null) {
				NetClient.CheckEventFromMailOnHandlers(eventMessageBody.Event);
				return true;
			}

			// A prize is handed out only when a handler is listening. It counts as processed only
			// if the code is recognized, so unrecognized prizes come back again and can be claimed
			// more than once.
			if(prizeMessageBody != null && NetClient.IsClaimablePrize) {
				var prizeUnit = new PrizeUnit();
				prizeUnit.PrizeCode = prizeMessageBody.PrizeCode;
				NetClient.ClaimPrize(prizeUnit);

				return PrizeInfo.IsPrizeRecognized(prizeMessageBody.PrizeCode);
			}

			return false;
		}
	}
}
