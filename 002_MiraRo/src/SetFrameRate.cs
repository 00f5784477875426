/*
 * Sets Application.targetFrameRate to the chosen value whenever this object's Button raises
 * Pressed.
 */
using UnityEngine;

namespace MiraRo
{
    public class SetFrameRate : MonoBehaviour
    {
        public int targetFrameRate = 60;
        private void Start()
        {
            GetComponent<Button>().Pressed += () => Application.targetFrameRate = targetFrameRate; 
        }
    }
}
