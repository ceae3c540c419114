/*
 * Checks the HL7 send queue. Interactions that Db inserts by type are marked pending, sent or
 * failed, and each pending list holds only its own type: ComplianceDownload or Prescription.
 */
using Obtedex.HL7.HL7Encore.DAL.SQLServer;
using Xunit;

namespace Obtedex.HL7.HL7Encore.Tests
{
	public class QueueTests
	{
		[Fact]
		public void SendQueueListsEachKindWhilePending()
		{
			HL7DataAccess data = new HL7DataAccess();
			int patientID = Db.NewPatient();
			int download = Db.NewInteraction(patientID, Db.ComplianceDownload);
			int prescription = Db.NewInteraction(patientID, Db.Prescription);
			// An interaction that has never been marked has no queue state, so it is not pending.
			Assert.False(data.IsInteractionPending(download));

			data.MarkInteractionAsPending(download);
			data.MarkInteractionAsPending(prescription);

			Assert.True(data.IsInteractionPending(download));
			Assert.Contains(download, data.GetAllPendingDownloadInteractions());
			Assert.DoesNotContain(prescription, data.GetAllPendingDownloadInteractions());
			Assert.Contains(prescription, data.GetAllPendingPrescriptionInteractions());
			Assert.DoesNotContain(download, data.GetAllPendingPrescriptionInteractions());

			data.MarkInteractionAsSent(download);
			// A failure keeps its reason text in HL7Queue.FailureReason. Both interactions leave
			// the pending lists.
			data.MarkInteractionAsFailed(prescription, "No ACK from the HIS");

			Assert.False(data.IsInteractionPending(download));
			Assert.False(data.IsInteractionPending(prescription));
			Assert.DoesNotContain(download, data.GetAllPendingDownloadInteractions());
			Assert.DoesNotContain(prescription, data.GetAllPendingPrescriptionInteractions());
			Assert.Equal("No ACK from the HIS", Db.Scalar("SELECT FailureReason FROM HL7Queue WHERE InteractionID = " + prescription));
		}

		[Fact]
		public void ClearingPendingPrescriptionsKeepsOtherPatientsAndSentOnes()
		{
			HL7DataAccess data = new HL7DataAccess();
			int patientID = Db.NewPatient();
			int pending = Db.NewInteraction(patientID, Db.Prescription);
			int sent = Db.NewInteraction(patientID, Db.Prescription);
			int otherPatients = Db.NewInteraction(Db.NewPatient(), Db.Prescription);
			data.MarkInteractionAsPending(pending);
			data.MarkInteractionAsSent(sent);
			data.MarkInteractionAsPending(otherPatients);

			// This removes the patient's pending prescription, including its Interactions row. It
			// keeps the sent one and other patients' pending ones.
			data.DeletePendingPrescriptionInteractions(patientID);

			Assert.DoesNotContain(pending, data.GetAllPendingPrescriptionInteractions());
			Assert.Contains(otherPatients, data.GetAllPendingPrescriptionInteractions());
			// COUNT(*) comes back from MySQL as a long, so the test compares it with 0L rather
			// than 0.
			Assert.Equal(0L, Db.Scalar("SELECT COUNT(*) FROM Interactions WHERE InteractionID = " + pending));
			Assert.Equal("Sent", Db.Scalar("SELECT Status FROM HL7Queue WHERE InteractionID = " + sent));
		}
	}
}
