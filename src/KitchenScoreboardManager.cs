/*
 * Once per second of accumulated frame time, copies the kitchen's three toast counts and the
 * elapsed play time into text meshes.
 */
using UnityEngine;

public class KitchenScoreboardManager : MonoBehaviour {

    public Kitchen kitchen;

    public TextMesh   countUncooked;
    public TextMesh   countToasted;
    public TextMesh   countBurnt;
    public TextMesh   timerText;

    float             timer   = 0;
    float             ticker  = 0;
    int               minutes = 0;
    int               seconds = 0;

    void Update () {
        ticker  += Time.deltaTime;
        timer   += Time.deltaTime;
        if (ticker > 1) {

            countUncooked.text  = updateCount(0);
            countToasted.text   = updateCount(1);
            countBurnt.text     = updateCount(2);

            // Example: a timer of 65.4 gives minutes 1 and seconds 5, shown as 1:05; the branch
            // below adds the leading zero only for seconds under 10.
            minutes = Mathf.FloorToInt(timer / 60f);
            seconds = Mathf.FloorToInt(timer % 60f);
            if (seconds < 10) {
                timerText.text = minutes + ":0" + seconds;
            } else {
                timerText.text = minutes + ":"  + seconds;
            }

            ticker = 0;
        }
    }

    /// <summary>
    /// Indexes 0, 1 and 2 are read as the uncooked, toasted and burnt counts; a count of 7 is shown
    /// as x  07.
    /// </summary>
    string updateCount(int toastIndex) {

        if (kitchen.toastCount[toastIndex] < 10) {
            return "x  0" + kitchen.toastCount[toastIndex];
        } else {
            return "x  " + kitchen.toastCount[toastIndex];
        }
    }


}
