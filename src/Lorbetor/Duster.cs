/*
 * Cleans objects that this duster's trigger touches. Each entry into a Cleanliness object removes
 * one dust level and fades its material, and the dust particles' playback limits this to one step
 * per burst. At zero dust it adds shine particles shaped to the object's mesh, only once per
 * object. Vacuumable objects with a ps are handed to Dusted instead.
 */
using UnityEngine;


namespace Lorbetor
{
    public class Duster : MonoBehaviour
    {
        public ParticleSystem particles_Dust;
        public ParticleSystem particles_Shine;

        private void OnTriggerEnter(Collider other)
        {
            if (other.GetComponent<Cleanliness>())
            {
                Cleanliness clean = other.GetComponent<Cleanliness>();
                // While the previous dust burst is still playing, a new entry removes no dust.
                if (!particles_Dust.isPlaying && clean.dustLevel >0)
                {
                    clean.dustLevel -= 1f;
                    // _Blend1 gets dustLevel divided by ten, so dust 7 drops to 6 and sets 0.6.
                    // Renderer.material gives this renderer its own material instance.
                    clean.GetComponent<Renderer>().material.SetFloat("_Blend1", clean.dustLevel/10);
                    particles_Dust.Play();
                }
                else if (clean.dustLevel <= 0 && other.GetComponentInChildren<ParticleSystem>() == null)
                {
                    GameObject shiny = Object.Instantiate(particles_Shine.gameObject, other.transform);
                    ParticleSystem ps = shiny.GetComponent<ParticleSystem>();
                    shiny.transform.localPosition = Vector3.zero;
                    var psMesh = ps.shape;
                    // The shape copies the touched object's mesh and scale so the sparkles spread
                    // over its surface.
                    psMesh.mesh = other.GetComponent<MeshFilter>().mesh;
                    psMesh.scale = other.transform.localScale;
                    ps.Play();
                }
            }
            else if (other.GetComponent<Vacuumable>() && other.GetComponent<Vacuumable>().ps)
            {
                other.GetComponent<Vacuumable>().Dusted();
            }

        }

   
        private void OnTriggerExit(Collider other)
        {
            if (other.GetComponent<Cleanliness>())
            {
                particles_Dust.Stop();
            }
        }
    }
}
