/*
 * Holds the ParticleSystem found under each large and small booster object and, every frame,
 * rewrites each system's start color so its alpha follows alphaValue for large boosters and
 * smallBoosterAlpha for small ones. Start caches the systems and one base color per group, and
 * Update reuses them, so Start must have run and the booster arrays must not change afterwards.
 */
using UnityEngine;

/// <summary>
/// Caches the thruster particle systems of the large and small boosters and sets their start
/// colors with alphas taken from the inspector every frame.
/// </summary>
public class BoosterParticlesController : MonoBehaviour {

    public GameObject[] particleContainers;
    public GameObject[] smallBoosters;
    public float alphaValue;
    public float smallBoosterAlpha;

    public float largeBoosterVelocityMultiplier = 1f;

    private ParticleSystem[] _largeBoosterThrusters;
    private ParticleSystem[] _smallBoosterThrusters;

    private int _numberOfLargeBoosters;
    private int _numberOfSmallBoosters;

    private Color _largeThrusterColor;
    private Color _smallThrusterColor;

    private MaterialPropertyBlock _propBlock;

	void Start () {
		
        _propBlock = new MaterialPropertyBlock();

        _numberOfLargeBoosters = particleContainers.Length;
        _numberOfSmallBoosters = smallBoosters.Length;

        _largeBoosterThrusters = new ParticleSystem[_numberOfLargeBoosters];
        _smallBoosterThrusters = new ParticleSystem[_numberOfSmallBoosters];

        for (int i = _numberOfLargeBoosters - 1; i >= 0; i--)
        {
            // Transform.Find with a plain name searches only direct children, so each container
            // needs a direct child named ThrusterParticles with a ParticleSystem on it.
            Transform thruster = particleContainers[i].transform.Find("ThrusterParticles");
            ParticleSystem particleSystem = thruster.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
            ParticleSystem.MainModule particleMain = particleSystem.main;
            // Overwritten on each pass; since the loop counts down, the color kept is the one from
            // the system under index 0.
            _largeThrusterColor = particleMain.startColor.color;
            _largeBoosterThrusters[i] = particleSystem;
        }

        for(int i = _numberOfSmallBoosters - 1; i >= 0 ; i--)
        {
            Transform thruster = smallBoosters[i].transform.Find("ThrusterParticles");
            ParticleSystem particleSystem = thruster.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
            ParticleSystem.MainModule particleMain = particleSystem.main;
            _smallThrusterColor = particleMain.startColor.color;
            _smallBoosterThrusters[i] = particleSystem;
        }
	}

    void Update()
    {
        Color newColor;

        newColor = _largeThrusterColor;
        // Only alpha changes; the RGB of the cached base color is reused for every system in the
        // group.
        newColor.a = alphaValue;

        for (int i = _numberOfLargeBoosters - 1; i >= 0; i--)
        {
            ParticleSystem thruster = _largeBoosterThrusters[i];
            ParticleSystem.MainModule particleMain = thruster.main;
            // MainModule is a struct, but its setters write straight into the particle system, so
            // no copy needs assigning back.
            particleMain.startColor = newColor;
        }
        newColor = _smallThrusterColor;
        newColor.a = smallBoosterAlpha;

        foreach (ParticleSystem thruster in _smallBoosterThrusters)
        {
            ParticleSystem.MainModule particleMain = thruster.main;
            particleMain.startColor = newColor;
        }
    }
}//end BoosterParticlesController
