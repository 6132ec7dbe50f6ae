/*
 * Sprays decals from this object's position for a limited time. Each frame an emission counter
 * grows by emissionPerSec scaled by intensityCurve, and each time it reaches 1 one emission fires.
 * An emission picks a direction, raycasts against scenery layers to place a static decal (floor
 * art when the hit is on the MiniMap layer), then finds colliders on entity layers within range
 * and places an entity decal on a random limb of each UnitController within 20 degrees of that
 * direction. Decals go through the DecalManager found in Start, and the object destroys itself
 * once destroyAfterSecs has passed.
 */
using UnityEngine;

public class DecalEmitter : MonoBehaviour
{
    public float range;
    public float spreadDegrees;
    public string[] wallAndEntityDecalNames;
    public string[] floorDecalNames;
    public float wallAndEntityDecalSize;
    public float floorDecalSize;
    public int emissionPerSec;
    public int decalRandomRotationRange = 360;
    public AnimationCurve intensityCurve;
    public float destroyAfterSecs;

    private float startTime;
    private float counter;
    private int sceneryLayerMask;
    private int entityMask;

    private DecalManager manager;

    void Start()
    {
        startTime = Time.time;
        counter = 0;

        sceneryLayerMask = (1 << LayerMask.NameToLayer("EnvironmentOpaque")) | (1 << LayerMask.NameToLayer("MiniMap"));
        entityMask = (1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("Entity")) | (1 << LayerMask.NameToLayer("EntityTransparent")) | (1 << LayerMask.NameToLayer("Vehicle"));

        manager = DecalManager.GetInstance();
    }

    void Update()
    {
        float curTime = Time.time - startTime;
        float intensity = 0;

        // Reads the curve's last key by index, so intensityCurve needs at least one key; once that
        // key's time has passed, intensity stays 0 and emission stops while the object waits to be
        // destroyed.
        if(intensityCurve[intensityCurve.length-1].time > curTime)
        {
            intensity = intensityCurve.Evaluate(curTime);
        }

        counter += Time.deltaTime * emissionPerSec * intensity;

        // At most one emission fires per frame and the remainder carries over: at 30 per second,
        // intensity 1 and deltaTime 0.05, the counter gains 1.5, fires once and keeps 0.5.
        if(counter >= 1)
        {
            counter -= 1;

            if(manager != null) //manager could disappear in in-engine-demo
                EmitDecals();
        }

        if(destroyAfterSecs < curTime)
        {
            Destroy(gameObject);
        }
    }

    void EmitDecals()
    {
        // The Euler value is overwritten by every branch below; only the chosen direction is used.
        Vector3 direction = transform.rotation.eulerAngles;

        //far crappy way, but works
        if(spreadDegrees >= 360)
        {
            direction = UnityEngine.Random.insideUnitSphere;
        }
        else if(spreadDegrees < 0f)
        {
            direction = Vector3.down;
        }
        else
        {
            direction = Utilities.GetPointOnUnitSphereCap(transform.rotation, spreadDegrees / 2f);
        }

        Debug.DrawLine(transform.position, transform.position + direction.normalized * range, Color.cyan, 0.1f);

        //check if there are walls
        RaycastHit hit;
        Ray ray = new Ray(transform.position, direction.normalized);
        bool detected = Physics.Raycast(ray, out hit, range, sceneryLayerMask);

        if (detected)
        {
            string[] decalNames = this.wallAndEntityDecalNames;
            float decalSize = wallAndEntityDecalSize;

            // Hits on the MiniMap layer count as floor and use the floor decal set and size.
            if(hit.collider.gameObject.layer == LayerMask.NameToLayer("MiniMap")) //floor
            {
                decalNames = this.floorDecalNames;
                decalSize = floorDecalSize;
            }

            manager.CreateStaticDecal(decalNames, decalSize, decalRandomRotationRange, hit.point, direction.normalized);
        }

        //check if there are entities here
        int hitCount = Physics.OverlapSphereNonAlloc(transform.position, range, Utilities.overlapColliderBuffer, entityMask);

        for (int i = 0; i < hitCount; i++)
		{
            UnitController unit = Utilities.overlapColliderBuffer[i].gameObject.GetComponent<UnitController>();

            if(unit != null)
            {
                float angleVisibilitySource = Vector3.Angle(direction, unit.visibility_source[0].position - transform.position);
                float angleRoot = Vector3.Angle(direction, unit.transform.position - transform.position);

                // A unit qualifies if either its first visibility source or its root lies within
                // 20 degrees of the emission direction.
                if(angleVisibilitySource <= 20f || angleRoot <= 20f) //if roots are within 20 degree of the sphere
                {
                    Limb limb = GameMechanics.GetRandomLimb();
                    Vector3 point = unit.GetRandomLimbSurfacePoint(limb, transform.position); //where bullet would hit on the surface
                    // Points from the surface back toward the emitter, so it is negated when
                    // passed as the decal's forward direction into the limb.
                    Vector3 bulletDirection = (transform.position - point).normalized;

                    manager.CreateEntityDecal(unit, limb, wallAndEntityDecalNames, wallAndEntityDecalSize, decalRandomRotationRange, point, -bulletDirection);
                }
            }
        }
    }
}
