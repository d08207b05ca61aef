using UnityEngine;

namespace Belvodex.DeezNuts
{
    /// <summary>Swings the sack back to its place after a kick, and keeps its size and hair current.</summary>
    public class Swing : MonoBehaviour
    {
        private const float Stiffness = 60f;
        private const float Damping = 6f;

        private Vector3 velocity;

        /// <summary>Push the sack; the spring brings it back.</summary>
        public void Kick(Vector3 push) => velocity += push;

        private void LateUpdate()
        {
            // A damped spring towards the sack's place.
            var offset = transform.localPosition - Sacks.Place;
            velocity -= (offset * Stiffness + velocity * Damping) * Time.deltaTime;
            transform.localPosition += velocity * Time.deltaTime;

            // Read every frame, so values that arrive from the server show on the next one.
            var level = transform.parent.GetComponent<Character>().m_level;
            transform.localScale = Vector3.one * (Settings.Size * (1f + Settings.Growth * (level - 1)));
            GetComponent<MeshFilter>().sharedMesh = Sacks.MeshFor(Settings.Hairiness);
        }
    }
}
