/*
 * Runs a room door: a logged-in player who enters the trigger gets a button that opens the door,
 * and leaving the trigger closes it. Both swings are async frame-by-frame animations. The closed,
 * moving and inside flags keep the two swings from overlapping, and they let an opening finished
 * after the player left close the door at once. A single door turns -90 degrees to open, and a
 * double door turns its two leaves in opposite directions.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Zenroro.SchoolMetaverse.StrutturaBase
{
    // Permette l'apertura porta se un utente è loggato |Trigger Door - Aula
    public class DoorOpener : MonoBehaviour
    {
        /// <summary>
        /// Chooses doubleDoor, where index 0 opens by +90 and index 1 by -90, instead of the single
        /// door.
        /// </summary>
        public bool HasDoubleDoor;

        private int id;
        [SerializeField] private Button openDoorButton;
        [SerializeField] private GameObject door;
        [SerializeField] private GameObject[] doubleDoor;
        private bool closed = true;
        // The player is in the trigger; a swing under way makes the next one wait for its end.
        private bool inside;
        private bool moving;

        private void Start()
        {
            // Only single doors checked while logged in at Start get an id from their name.
            if (HasDoubleDoor || !SchoolEvents.IsLoggedIn) return;
            GetID();
        }

        private void OnTriggerEnter(Collider other)
        {
            // Only the collider named "FPS_Parent" counts as the player.
            if (other.name != "FPS_Parent") return;

            if (SchoolEvents.IsLoggedIn)
            {
                inside = true;
                // Clearing first means entering again does not stack handlers, so a click runs
                // OpenDoor once.
                openDoorButton.onClick.RemoveAllListeners();
                openDoorButton.onClick.AddListener(OpenDoor);
                openDoorButton.gameObject.SetActive(true);
            }
        }
        private void OnTriggerExit(Collider other)
        {
            if (other.name != "FPS_Parent") return;

            if (SchoolEvents.IsLoggedIn)
            {
                inside = false;
                openDoorButton.gameObject.SetActive(false);
                // Closing happens only after an opening has fully finished; an opening still under
                // way closes the door itself at its end.
                if (!closed && !moving) CloseDoor();
            }
        }

        private void GetID()
        {
            var name = this.name;
            name = name.Replace("Trigger_Door", "");
            // The name minus "Trigger_Door" must parse as an integer, e.g. "Trigger_Door3" gives
            // 3, or int.Parse throws.
            id = int.Parse(name);

            // An id above the count of aule, e.g. 5 with four entries, turns the trigger collider
            // off, so the button never shows.
            if (id > StaticSchoolData.aule.Count)
                GetComponent<Collider>().enabled = false;
        }

        private async void OpenDoor()
        {
            // t grows by twice the frame time, and Mathf.Lerp clamps it at 1, so a swing ends in
            // about half a second exactly on the target angle.
            float t = 0;

            openDoorButton.gameObject.SetActive(false);

            // A closing still under way ends first; a door already open turns no further.
            while (moving) await Task.Yield();
            if (!closed) return;
            moving = true;

            if (!HasDoubleDoor) // se non ha la doppia porta
            {
                var targetYRight = door.transform.eulerAngles.y - 90;
                var newYRight = door.transform.eulerAngles.y;
                var eulerAngleYRight = door.transform.eulerAngles.y;

                // Ends on the local newYRight, not on the read-back angle, so eulerAngles wrapping
                // (such as -90 read back as 270) cannot stall the loop.
                while (newYRight > targetYRight)
                {
                    if (!door) return;
                    t += Time.deltaTime * 2f;
                    newYRight = Mathf.Lerp(eulerAngleYRight, targetYRight, t);
                    door.gameObject.transform.eulerAngles = new Vector3(0, newYRight, 0);
                    await Task.Yield();
                }
            }
            else
            {
                var targetYLeft = doubleDoor[0].transform.eulerAngles.y + 90;
                var newYLeft = doubleDoor[0].transform.eulerAngles.y;
                var eulerAngleYLeft = doubleDoor[0].transform.eulerAngles.y;
                var targetYRight = doubleDoor[1].transform.eulerAngles.y - 90;
                var newYRight = doubleDoor[1].transform.eulerAngles.y;
                var eulerAngleYRight = doubleDoor[1].transform.eulerAngles.y;

                // Both leaves share t, so they reach their targets on the same frame.
                while (newYLeft < targetYLeft && newYRight > targetYRight)
                {
                    if (!doubleDoor[0] && !doubleDoor[1]) return;

                    t += Time.deltaTime * 2f;
                    newYLeft = Mathf.Lerp(eulerAngleYLeft, targetYLeft, t);
                    doubleDoor[0].gameObject.transform.eulerAngles = new Vector3(0, newYLeft, 0);

                    newYRight = Mathf.Lerp(eulerAngleYRight, targetYRight, t);
                    doubleDoor[1].gameObject.transform.eulerAngles = new Vector3(0, newYRight, 0);

                    await Task.Yield();
                }
            }

            // Set only after the swing ends; a player who left mid-swing gets the door closed now.
            closed = false;
            moving = false;
            if (!inside) CloseDoor();
        }

        private async void CloseDoor()
        {
            float t = 0;
            moving = true;

            if (!HasDoubleDoor) // se non ha la doppia porta
            {
                // Turns back +90 from the current angle, undoing the opening swing.
                var targetYRight = door.transform.eulerAngles.y + 90;
                var newYRight = door.transform.eulerAngles.y;
                var eulerAngleYRight = door.transform.eulerAngles.y;

                while (newYRight < targetYRight)
                {
                    if (!door || closed) return;
                    t += Time.deltaTime * 2f;
                    newYRight = Mathf.Lerp(eulerAngleYRight, targetYRight, t);
                    door.gameObject.transform.eulerAngles = new Vector3(0, newYRight, 0);
                    await Task.Yield();
                }
            }
            else
            {
                var targetYLeft = doubleDoor[0].transform.eulerAngles.y - 90;
                var newYLeft = doubleDoor[0].transform.eulerAngles.y;
                var eulerAngleYLeft = doubleDoor[0].transform.eulerAngles.y;
                var targetYRight = doubleDoor[1].transform.eulerAngles.y + 90;
                var newYRight = doubleDoor[1].transform.eulerAngles.y;
                var eulerAngleYRight = doubleDoor[1].transform.eulerAngles.y;

                while (newYLeft > targetYLeft && newYRight < targetYRight)
                {
                    if (!doubleDoor[0] && !doubleDoor[1]) return;
                    t += Time.deltaTime * 2f;
                    newYLeft = Mathf.Lerp(eulerAngleYLeft, targetYLeft, t);
                    doubleDoor[0].gameObject.transform.eulerAngles = new Vector3(0, newYLeft, 0);

                    newYRight = Mathf.Lerp(eulerAngleYRight, targetYRight, t);
                    doubleDoor[1].gameObject.transform.eulerAngles = new Vector3(0, newYRight, 0);

                    await Task.Yield();
                }
            }

            // Set only after a full swing, so an OpenDoor waiting on moving finds the door closed
            // and opens it again.
            closed = true;
            moving = false;
        }
    }
}
