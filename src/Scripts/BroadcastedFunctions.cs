/*
 * Keeps game-wide messages in one place. Each method sends a Unity BroadcastMessage with a fixed
 * method name to a GameObject and all its children, sometimes with one argument.
 * DontRequireReceiver means objects without a matching method are skipped without an error.
 * Receivers such as AudioController, Blinkable, ColorModifier and DisableAdsOnBuy declare methods
 * with these exact names. GlobalBroadcast sends a message to every active root object, borrowing a
 * pooled list and returning it afterwards.
 */
using UnityEngine;

public class BroadcastedFunctions {

	public static void OnDeath(GameObject target) {
		// The string must match the receiving method's name exactly; renaming a handler without
		// changing it here silently stops delivery.
		target.BroadcastMessage("OnDeath", SendMessageOptions.DontRequireReceiver);
	}

	public static void Die(GameObject target) {
		target.BroadcastMessage("Die", SendMessageOptions.DontRequireReceiver);
	}

	public static void OnDetectEnemy(GameObject target) {
		target.BroadcastMessage("OnDetectEnemy", SendMessageOptions.DontRequireReceiver);
	}

	public static void OnAttack(GameObject target) {
		target.BroadcastMessage("OnAttack", SendMessageOptions.DontRequireReceiver);
	}

	public static void OnAttackStop(GameObject target) {
		target.BroadcastMessage("OnAttackStop", SendMessageOptions.DontRequireReceiver);
	}

	public static void OnTookDamage(GameObject target) {
		target.BroadcastMessage("OnTookDamage", SendMessageOptions.DontRequireReceiver);
	}

	public static void HandleHit(GameObject target, Damager damager) {
		// The damager is passed as the single message argument.
		target.BroadcastMessage("HandleHit", damager, SendMessageOptions.DontRequireReceiver);
	}

	public static void SetDirection(GameObject target, Vector2 direction) {
		target.BroadcastMessage("SetDirection", direction, SendMessageOptions.DontRequireReceiver);
	}

	public static void UseItem(GameObject target) {
		target.BroadcastMessage("UseItem", SendMessageOptions.DontRequireReceiver);
	}

	public static void AddItem(GameObject target) {
		target.BroadcastMessage("AddItem", SendMessageOptions.DontRequireReceiver);
	}

	public static void RemoveItem(GameObject target) {
		target.BroadcastMessage("RemoveItem", SendMessageOptions.DontRequireReceiver);
	}

	public static void HoldItem(GameObject target, bool held) {
		target.BroadcastMessage("HoldItem", held, SendMessageOptions.DontRequireReceiver);
	}
	
	public static void PlayerHeal(GameObject target, float amount) {
		target.BroadcastMessage("PlayerHeal", amount, SendMessageOptions.DontRequireReceiver);
	}

	public static void OnBuy(GameObject target, int amount) {
		target.BroadcastMessage("OnBuy", amount, SendMessageOptions.DontRequireReceiver);
	}

	public static void OnSaveLoaded() {
		// Reaches every root so components can reload after saved data changes, as the cheat reset
		// does.
		GlobalBroadcast("OnSaveLoaded");
	}

	public static void GlobalBroadcast(string functionName) {
		// The list comes from a pool and is handed back by Put below, so no reference to it may be
		// kept.
		ZalvovexList<GameObject> allRootObjects = ZalvovexUtils.GetAllActiveRootObjects();

		// send message to all active root object
		foreach (GameObject go in allRootObjects) {
			// Skips entries destroyed since the list was built and objects that are no longer
			// roots, so no hierarchy receives the message twice.
			if (go && go.transform.parent ==  null) {
				go.BroadcastMessage(functionName, SendMessageOptions.DontRequireReceiver);
			}
		}

		ZalvovexCollectionPool<ZalvovexList<GameObject>, GameObject>.Put(allRootObjects);
	}

	public static void GlobalBroadcast(string functionName, object arg) {
		ZalvovexList<GameObject> allRootObjects = ZalvovexUtils.GetAllActiveRootObjects();

		// send message to all active root object
		foreach (GameObject go in allRootObjects) {
			if (go && go.transform.parent ==  null) {
				// Same as the overload above, but one argument is forwarded to every receiver.
				go.BroadcastMessage(functionName, arg, SendMessageOptions.DontRequireReceiver);
			}
		}

		ZalvovexCollectionPool<ZalvovexList<GameObject>, GameObject>.Put(allRootObjects);
	}
}
