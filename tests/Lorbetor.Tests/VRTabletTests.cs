using System.Linq;
using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	public class VRTabletTests
	{
		[Fact]
		public void AHandTakesATransmitterFromTheTabletBar()
		{
			FallbackHand hand = PlayerRun.VRSandbox();
			Tablet tablet = PlayerManager.vrPlayer.tablet;

			// the controls tab: its pop-up adds a left-hand transmitter, which the tablet's bar shows
			PlayerRun.Click(tablet.transform.Find("Tabs/ControlsTab").gameObject);
			Assert.True(tablet.controlsUI.gameObject.activeInHierarchy);
			Assert.False(tablet.partsUI.gameObject.activeInHierarchy);
			TransmitterCategoryListPopUp add = tablet.GetComponentInChildren<TransmitterCategoryListPopUp>();
			PlayerRun.Click(add.transform.Find("Open").gameObject);
			PlayerRun.Click(add.items.First((i) => i.data == TransmitterCategory.Left).button.gameObject);
			StandIn.Step(2);
			Transmitter transmitter = RobotManager.I.transmitterManager.transmitters.Single();
			TransmitterItem item = tablet.GetComponentsInChildren<TransmitterItem>().Single((i) => i.transmitter == transmitter && i.GetComponentInParent<TransmitterBarUI>() != null);

			// the hand touches its toggle and pulls the trigger: the transmitter is in that hand, its model shown
			PlayerRun.Touch(hand, item.transform.position);
			PlayerRun.Tap(KeyCode.Mouse0);
			Assert.True(transmitter.isActive);
			Assert.Same(transmitter, hand.AttachedTransmitter());
			Assert.True(hand.GetComponentInChildren<VRTransmitterModel>().gameObject.activeInHierarchy);
		}
	}
}
