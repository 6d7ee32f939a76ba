/*
 * Keeps a set of world particle systems following the player along z and swaps which set plays as
 * the speed level changes. Handlers wired in Awake start level 0 on game start, stop the current
 * set at the end, and on each speed-level change stop the old set before choosing a new one.
 */
using UnityEngine;

public class WorldParticleSystemHandler : MonoBehaviour {
    public ParticleSystem[] level0Particles;
    public ParticleSystem[] level1Particles;
    public ParticleSystem[] level2Particles;
    public ParticleSystem[] level3Particles;
    public ParticleSystem[] level4Particles;
    public ParticleSystem[] level5Particles;
    public ParticleSystem[] level6Particles;
    public ParticleSystem[] level7Particles;

    /// <summary>
    /// Null until the game first starts, so stopping or starting before then does nothing.
    /// </summary>
    ParticleSystem[] currentParticles;

    public PlayerZYController playerZYController;
    public GameProgression gameProgression;

    /// <summary>
    /// x and y come straight from this offset while z tracks the player; a player at z 42 puts this
    /// object at (0, 0.4, 52).
    /// </summary>
    public Vector3 positionOffset = new Vector3(0, 0.4f, 10);

    void Awake () {
        this.playerZYController.OnPlayerDidUpdatePositionDelegate += (player) => {
            this.gameObject.transform.position = new Vector3(positionOffset.x, positionOffset.y, player.transform.position.z + positionOffset.z);
        };

        this.gameProgression.OnStart += () => {
            this.currentParticles = this.level0Particles;
            this.StartCurrentParticles();
        };

        this.gameProgression.OnEnd += () => {
            this.StopCurrentParticles();
        };

        this.gameProgression.OnSpeedLevelIndexChanged += (combo) => { 
            this.StopCurrentParticles();
            switch (combo) {
            case 0:
                this.currentParticles = this.level0Particles;
                break;
            case 1:
                this.currentParticles = this.level1Particles;
                break;
            case 2:
                this.currentParticles = this.level2Particles;
                break;
            case 3:
                this.currentParticles = this.level3Particles;
                break;
            case 4:
                this.currentParticles = this.level4Particles;
                break;
            case 5:
                this.currentParticles = this.level5Particles;
                break;
            case 6:
                this.currentParticles = this.level6Particles;
                break;
            // Levels above 6 share level7Particles; a negative level keeps the set just stopped,
            // which is then restarted below.
            default:
                if(combo > 6) {
                    this.currentParticles = this.level7Particles;
                }
                break;
            }
            // Particles restart only while the progression object is active.
            if(this.gameProgression.gameObject.activeSelf) {
                this.StartCurrentParticles();
            }
        };
    }

    void StopCurrentParticles() {
        if(this.currentParticles == null) return;
        foreach (var p in this.currentParticles) {
            // Clears live particles as well as stopping emission, so the old level's particles
            // vanish at once.
            p.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
    }
		void StartCurrentParticles() {
			if(this.currentParticles == null) return;
			foreach (var p in this.currentParticles) {
				p.Play();
			}
		}
}
