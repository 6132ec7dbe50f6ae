using System.Linq;
using UnityEngine;
using Xunit;

// The melee attacks that every race has, the unarmed attack and the push kick, in a solo mission.
public class MatchMeleeTests
{
	[Fact]
	public void AnUnarmedUnitStrikesAndPushKicksAnAdjacentEnemy()
	{
		// Ash, with empty hands, and an idle raider of the computer's beside him.
		UnitController ash = MatchTriggerTests.PlaySolo(new CharacterData(), null, map => map.definedAIBehaviors.Add(new AIBehaviorHolder { name = "Idle" }),
			Content.Unit(new CharacterData { name = "Raider" }, new Vector3(11f, 0f, 10f), 1, "Idle"));
		UnitController raider = GameManager.GetInstance().GetAllPlayerInfo().Single(p => p.team == 1).units.Single();
		UnityEngine.Object.FindObjectOfType<InputHandler>().SelectUnit(ash);
		// Whether the next blow of this attack, once given, lands: the raider's health drops as it arrives (the game rolls
		// the hit; between blows his health creeps back up).
		System.Func<System.Action, WeaponController, bool> lands = (attack, weapon) =>
		{
			float fired = weapon.lastShotTime;
			attack();
			StartTests.RunUntil(() => weapon.lastShotTime != fired, 300);
			float health = raider.charInfo.status.currentHealth;
			StartTests.RunUntil(() => raider.charInfo.status.currentHealth < health, 30);
			return raider.charInfo.status.currentHealth < health;
		};
		string log = StartTests.ErrorsWhile(() =>
		{
			// The raider is struck where the mouse points (the handler finds it with a ray), until a blow lands; then E
			// push-kicks the closest enemy in sight, until a kick lands.
			Assert.Contains(Enumerable.Range(0, 20), _ => lands(() => ash.ShootEntity(raider.photonView.viewID), ash.inventory.meleeAttack1.weaponController));
			Assert.Contains(Enumerable.Range(0, 20), _ => lands(() => EditorDriving.Hold(KeyCode.E, 1), ash.inventory.pushKick.weaponController));
		});

		Assert.DoesNotMatch("Error|Exception", log);
	}
}
