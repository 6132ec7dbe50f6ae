using System.Linq;
using UnityEngine;
using Xunit;

// The melee attacks that every race has, the unarmed attack and the push kick, in a solo mission.
public class MatchMeleeTests
{
	// Whether the next blow of this attack, once given, lands: the target's health drops as it arrives (the game rolls
	// the hit; between blows its health creeps back up).
	private static bool Lands(UnitController target, System.Action attack, WeaponController weapon)
	{
		float fired = weapon.lastShotTime;
		attack();
		StartTests.RunUntil(() => weapon.lastShotTime != fired, 300);
		float health = target.charInfo.status.currentHealth;
		StartTests.RunUntil(() => target.charInfo.status.currentHealth < health, 30);
		return target.charInfo.status.currentHealth < health;
	}

	[Fact]
	public void AnUnarmedUnitStrikesAndPushKicksAnAdjacentEnemy()
	{
		// Ash, with empty hands, and an idle raider of the computer's beside him.
		UnitController ash = MatchTriggerTests.PlaySolo(new CharacterData(), null, map => map.definedAIBehaviors.Add(new AIBehaviorHolder { name = "Idle" }),
			Content.Unit(new CharacterData { name = "Raider" }, new Vector3(11f, 0f, 10f), 1, "Idle"));
		UnitController raider = GameManager.GetInstance().GetAllPlayerInfo().Single(p => p.team == 1).units.Single();
		UnityEngine.Object.FindObjectOfType<InputHandler>().SelectUnit(ash);
		string log = StartTests.ErrorsWhile(() =>
		{
			// The raider is struck where the mouse points (the handler finds it with a ray), until a blow lands; then E
			// push-kicks the closest enemy in sight, until a kick lands.
			Assert.Contains(Enumerable.Range(0, 20), _ => Lands(raider, () => ash.ShootEntity(raider.photonView.viewID), ash.inventory.meleeAttack1.weaponController));
			Assert.Contains(Enumerable.Range(0, 20), _ => Lands(raider, () => EditorDriving.Hold(KeyCode.E, 1), ash.inventory.pushKick.weaponController));
		});

		Assert.DoesNotMatch("Error|Exception", log);
	}

	[Fact]
	public void TheHostileFireShareLeavesABlowOnASquadMateWhole()
	{
		// Ash and Brook, with empty hands; hostile fire is off and friendly fire full.
		UnitController ash = MatchTriggerTests.PlaySolo(new[] { new CharacterData(), new CharacterData { name = "Brook" } }, null);
		UnitController brook = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units.Single(u => u != ash);
		GameManager.GetInstance().GetServerConfig().hostileFirePercent = 0;
		GameManager.GetInstance().GetServerConfig().friendlyFirePercent = 100;

		// Ash strikes Brook until a blow lands: it hurts him.
		Assert.Contains(Enumerable.Range(0, 20), _ => Lands(brook, () => ash.ShootEntity(brook.photonView.viewID), ash.inventory.meleeAttack1.weaponController));
	}
}
