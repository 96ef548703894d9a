// Stand-in for the asset-store package HSV Tutorial: ordered stages, each a set of GameObjects shown while the
// stage plays. Stages count from 1.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HSVStudio.Tutorial
{
    public class HSVTutorialManager : MonoBehaviour
    {
        [Serializable]
        public class Stage
        {
            public List<GameObject> objects = new List<GameObject>();
        }

        [Header("Stages")]
        public List<Stage> stages = new List<Stage>();

        private int currentStage = 1;

        /// <summary>
        /// Makes stageStep the current stage and, with autoStart, shows it.
        /// </summary>
        public void PlayStage(int stageStep, bool autoStart = true)
        {
            currentStage = stageStep;
            PlayStage(autoStart);
        }

        /// <summary>
        /// Shows the current stage again.
        /// </summary>
        public void PlayStage(bool autoStart = true)
        {
            if (autoStart)
            {
                SetStageShown(true);
            }
        }

        public void StopStage()
        {
            SetStageShown(false);
        }

        private void SetStageShown(bool shown)
        {
            foreach (GameObject stageObject in stages[currentStage - 1].objects)
            {
                stageObject.SetActive(shown);
            }
        }
    }
}
