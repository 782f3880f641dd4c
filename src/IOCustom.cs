/*
 * Obsolete interactive object that shows a fixed display name and top text, with empty left, right
 * and direct hints. Its id doubles as the sight hint, so the display name is what appears when it
 * is looked at. ioStart applies the configured trigger distance and marks it ready at once.
 */
using UnityEngine;

[System.Obsolete]
public class IOCustom : InteractiveObject
    {

        [Tooltip("Object name")]
        public string _displayname = "NaN";
        [Tooltip("Top text")]
        public string toptext = string.Empty;
        [Tooltip("Trigger distance")]
        public float _distance = 4f;


        public override string getIOId()
            {
            return _displayname;
            }

        public override string getLeftHint()
            {
            return string.Empty;
            }

        public override string getRightHint()
            {
            return string.Empty;
            }

        public override string getTopHint()
            {
            return toptext;
            }

        public override string getDirectHint()
            {
            return string.Empty;
            }

        public override string getSightHint()
            {
            return getIOId();
            }

        protected override void ioStart()
            {
            setDistance(_distance);
            setReady(true);
            }
    }
