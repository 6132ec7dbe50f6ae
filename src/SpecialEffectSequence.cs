/*
 * Plays a set of effects as one timed unit. Awake creates each element's effect as a child and
 * disables the component. Play records the start time, enables Update and runs it once. Update
 * starts each effect once its delay has passed and, after destroyAfterSecs, stops them all and
 * returns the object to the pool; Stop halts playing effects early.
 */
using UnityEngine;

[System.Serializable]
public class SpecialEffectSequence : MonoBehaviour
{
    [AssetID(AssetRefType.SpecialFXSequence)]
	public int assetID;
	public SpecialEffectSequenceElement[] sequence;
	
	internal float startTime;
	internal bool isPlaying;
	
	/// <summary>
	/// Zero or negative turns the timeout off, so the sequence runs until Stop is called.
	/// </summary>
	public float destroyAfterSecs;
	
	//Whether the sequence should play the ingame network synced logic
	private bool relevant;
	
	void Awake()
	{
        isPlaying = false;
		// instance all particle systems
		for(int i=0;i<sequence.Length;++i)
		{
			SpecialEffectSequenceElement elem = sequence[i];
			// When the lookup returns null, the element keeps a null effect, and later loops skip
			// it.
			SpecialEffect eff = AssetDB.GetInstance().GetPrefab<SpecialEffect>(elem.effectID);
			if (eff != null)
			{
				GameObject effInstance = Instantiate(AssetDB.GetInstance().GetPrefab<SpecialEffect>(elem.effectID).gameObject, transform.position, transform.rotation);
				// As children, the effects follow the sequence's transform and go back to the pool
				// with it.
				effInstance.transform.parent = transform;
				elem.SetEffectInstance(effInstance.GetComponent<SpecialEffect>());
				elem.effect.partOfSequence = true;
			}
            else
			{
				Debug.LogError("Missing effect("+elem.effectID+") in sequence "+gameObject.name);
			}
		}
		
		// Kept disabled so Update does not run before Play.
		enabled = false;
	}
	
	//Plays the sequence from its start
	public void Play(bool relevant = false)
	{
		enabled = true; // so update is called
			
		startTime = Time.time;
		isPlaying = true;
		
		this.relevant = relevant;
		
		// With this call, an element with delay 0 starts in the same frame as Play, not the next
		// one.
		Update(); // so that positive delayed effects are called immediately after play is called
	}
	
	public void Stop()
	{
		// Makes repeated Stop calls do nothing.
		if (isPlaying)
		{
			// stop all fx
			foreach(SpecialEffectSequenceElement elem in sequence)
			{
				if (elem.effect != null && elem.effect.isPlaying)
				{
					elem.effect.Stop();
				}
			}
			
			isPlaying = false;
			enabled = false;
		}
	}
	
	void Update()
	{
		// start delayed play
		for(int i=0;i<sequence.Length;++i)
		{   
            SpecialEffectSequenceElement elem = sequence[i];
            
            // Example: Play at time 10.0 with delay 0.5 starts the effect in the first frame where
            // Time.time is at least 10.5.
            if (elem.effect != null && !elem.effect.isPlaying && elem.delay <= (Time.time - startTime))
            {
                elem.effect.Play(relevant);
            }
		}
        
        // stop if duration expired
		if (destroyAfterSecs > 0f && (Time.time - startTime) > destroyAfterSecs)
		{
			isPlaying = false;
			
			for(int i=0;i<sequence.Length;++i)
            {
                SpecialEffectSequenceElement elem = sequence[i];
                
                if (elem.effect != null)
                {
                    elem.effect.Stop();
                }
            }
			
            // Returns the whole object, child effects included, for reuse.
            AssetDB.GetInstance().ReturnPooledInstance(gameObject);
		}
	}
}


[System.Serializable]
public class SpecialEffectSequenceElement
{
	public string name;
	public float delay;
    [AssetRef(AssetRefType.SpecialFX)]
    public int effectID;

	// runtime
	[System.NonSerialized]
	internal SpecialEffect effect;
	
	public void SetEffectInstance(SpecialEffect effect)
	{
		this.effect = effect;
	}
}
