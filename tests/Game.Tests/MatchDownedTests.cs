using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A player's unit brought down in a solo mission (no instant death there), and revived by a teammate.
public class MatchDownedTests
{
	[Fact]
	public void AUnitShotDownBleedsOutUnderItsBarsUntilATeammatesMedkitRaisesIt()
	{
		// Ash, and Brook with a medkit; beside them a raider of the computer's with a rifle, idle until its player orders it.
		UnitController ash = MatchTriggerTests.PlaySolo(new[] { new CharacterData(), new CharacterData { name = "Brook", itemRefs = { new ItemRef(0x00040202, 1) } } },
			() => { Content.Rifle(0x00040101, 0x00040102); Content.Medkit(0x00040202); },
			map => map.definedAIBehaviors.Add(new AIBehaviorHolder { name = "Idle" }),
			Content.Unit(new CharacterData { name = "Raider", hand1Ref = new ItemRef(0x00040101, 1), hand1AmmoRef = new ItemRef(0x00040102, 10) }, new Vector3(16f, 0f, 10f), 1, "Idle"));
		UnitController brook = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units.Single(u => u != ash);
		UnitController raider = GameManager.GetInstance().GetAllPlayerInfo().Single(p => p.team == 1).units.Single();
		System.Func<Transform> bars = () => ash.transform.Find("incapacitationUIPrefab(Clone)");

		// The raider fires at Ash, as its player orders, shot after shot until he falls; a second later he lies bleeding out.
		string log = StartTests.ErrorsWhile(() =>
		{
			for (int shot = 0; shot < 10 && ash.IsAlive(); shot++)
			{
				float fired = raider.activeWeaponController.lastShotTime;
				raider.ShootEntity(ash.photonView.viewID);
				StartTests.RunUntil(() => raider.activeWeaponController.lastShotTime != fired, 300);
				EngineLoop.Run(30);
			}
			EngineLoop.Run(60);
		});
		Assert.False(ash.IsAlive());
		Assert.InRange(ash.incapacitationTimer, 50f, 59.9f);
		// His bars: the bleed-out fill, in his side's colour, runs down with the timer; the revive fill is empty.
		Image bleedOut = bars().GetChild(1).GetChild(0).GetChild(0).GetComponent<Image>();
		Assert.Equal((ash.GetIndicatorColor(), 0f), (bleedOut.color, bars().GetChild(0).GetComponent<Image>().fillAmount));
		Assert.InRange(bleedOut.fillAmount, 0.8f, 0.999f);
		Assert.DoesNotMatch("Error|Exception", log);

		// Brook, selected, and the medicine key (1) takes his medkit; it is used on Ash as a click on him would (the click
		// handler finds its target with a ray). Ash gets up, his bars gone.
		log = StartTests.ErrorsWhile(() =>
		{
			Object.FindObjectOfType<InputHandler>().SelectUnit(brook);
			EngineLoop.Step();
			EditorDriving.Hold(KeyCode.Alpha1, 1);
			Item medkit = GUIManager.GetInstance().GetInputHandler().GetUsedItem();
			Assert.Equal(0x00040202, medkit.itemData.assetID);
			brook.UseSkill((int)Skill.Medicine, medkit.photonView.viewID, ash.photonView.viewID, Vector3.zero);
			StartTests.RunUntil(() => ash.IsAlive() && !ash.isRagdoll, 1800);
			EngineLoop.Step();
		});
		Assert.True(ash.IsAlive());
		Assert.False(ash.isRagdoll);
		Assert.Null(bars());
		Assert.DoesNotMatch("Error|Exception", log);
	}
}
