/*
 * Shows a running damage tally. Each destroyed-object message adds its amount, spawns a pooled
 * floating text at a fixed spot, updates the dollar total, and shakes the panel and a physics tag.
 * The first damage after a reset grows the bar and shows the tag; leaving live mode zeroes the
 * total and hides everything. The shake and show animations run as replaceable routines, so a new
 * hit restarts them instead of stacking them.
 */
using System;
using System.Collections;
using System.Timers;
using BeauPools;
using BeauRoutine;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
public class DamagesUI : MonoBehaviour
{
	public Rigidbody tagRigidbody;
	public GameObject bar;
	
	public FloatingText	damageAmount;
	public Text 		damageTotal;
	public Transform	poolRoot;
	
	public float totalDamages { get; private set; }
	Routine m_ShowRoutine;
	Routine _shakeRoutine;
	Routine _textFloat;
	
	Vector2 _textFloatPos;
	float _minShake = 5;
	float _maxShake = 20;
		
	BeauCast.Messenger m_Messenger;
	TextPool			m_TextPool;

	private void Awake()
	{
		m_TextPool = new TextPool();

		m_TextPool.ConfigureCapacity(64, 64, true);
		m_TextPool.Prefab = damageAmount;
		m_TextPool.ConfigureTransforms(poolRoot, null, true);
		m_TextPool.Initialize(null, null);

		m_Messenger = BeauCast.Messenger.Require(this)
			.Register<float>(DestructibleObject.Message.Destroyed, AddDamages)
			.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);

		HideDamages();

		// Records the floating text's position once, in the parent's local space, so every pooled
		// text spawns at that same spot.
		_textFloatPos = transform.parent.InverseTransformPoint(damageAmount.transform.position);
	}
	
	private void OnLiveModeChanged(bool inLive)
	{
		if (!inLive)
		{
			totalDamages = 0;
			HideDamages();
		}
	}

	private void HideDamages()
	{
		// A Y scale of zero collapses the bar, and ShowUI tweens it back to 1.
		bar.transform.localScale 		= new Vector3(1f, 0f, 1f);
		tagRigidbody.gameObject.SetActive(false);

		_shakeRoutine.Stop();
		m_ShowRoutine.Stop();

		m_TextPool.Reset();
	}

	private void AddDamages(float inAmount)
	{
		// Runs only on the first hit since a reset, because the total starts at 0.
		if (totalDamages <= 0)
		{
			ShowDamages();
		}

		CreateFloatingAmountText(inAmount);

		totalDamages += inAmount;
		// Formats the total as a dollar sign and two decimals; for example, 12.5 becomes $12.50.
		damageTotal.text = $"${totalDamages:0.00}";
		StartShake();
	}

	[ContextMenu("Show Damages")]
	private void ShowDamages()
	{
		m_ShowRoutine.Replace(this, ShowUI());
		tagRigidbody.gameObject.SetActive(true);
	}

	[ContextMenu("Start Shake")]
	private void StartShake()
	{
		_shakeRoutine.Replace(this, ShakeUI());

		// Impulse torque and force knock the tag each time, so the physics body swings on every
		// hit.
		tagRigidbody.AddRelativeTorque(new Vector3(0, 0, -2000), ForceMode.Impulse);
		tagRigidbody.AddRelativeForce(new Vector3(0, -2000, 0), ForceMode.Impulse);
	}
	
	private void CreateFloatingAmountText(float inAmount)
	{
		FloatingText text = m_TextPool.InnerPool.Alloc();
		text.transform.SetParent(transform.parent, false);
		text.transform.localPosition = _textFloatPos;

		// The text gives itself back to the pool through this callback when it finishes.
		text.Show($"${inAmount:0.00}", (t) => m_TextPool.InnerPool.Free(t));
	}

	private IEnumerator ShakeUI()
	{
		// Resets the transform before each shake so that an interrupted tween does not leave
		// offsets that build up over hits.
		transform.localEulerAngles 	= Vector3.zero;
		transform.localPosition 	= Vector3.zero;
		transform.localScale 		= Vector3.one;
		// The total text is doubled in size and then tweened back to normal over 0.4 seconds.
		damageTotal.transform.localScale = Vector3.one * 2;

		// Rotation and sideways movement each get a random amplitude between 5 and 20, ping-ponged
		// three times, and all three tweens run together.
		yield return Routine.Combine(
			TweenShortcuts.RotateTo(transform, UnityEngine.Random.Range(_minShake, _maxShake), 1f, Axis.Z, Space.Self)
				.Wave(Wave.Function.SmoothPingPong, 3)
				.Ease(Curve.BackOut),

			TweenShortcuts.MoveTo(transform, UnityEngine.Random.Range(_minShake, _maxShake), 1f, Axis.X, Space.Self)
				.Wave(Wave.Function.SmoothPingPong, 3)
				.Ease(Curve.BackOut),

			TweenShortcuts.ScaleTo(damageTotal.transform, 1f, 0.4f, Axis.XYZ)
				.Ease(Curve.CubeIn)
		);
	}

	private IEnumerator ShowUI()
	{
		yield return TweenShortcuts.ScaleTo(bar.transform, 1f, 1f, Axis.Y)
			.Ease(Curve.SineIn);
	}

	class TextPool : SerializablePool<FloatingText> { public TextPool() { } };
}
}
