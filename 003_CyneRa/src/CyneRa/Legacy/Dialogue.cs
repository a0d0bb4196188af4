using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace CyneRa.Legacy
{
    /// <summary>
    /// A branching conversation tagged with the situation that triggers it; nodes are walked by
    /// index, starting at node 0.
    /// </summary>
    public class Dialogue
    {
        public enum Condition
        {
            Default, // The default script
            Offline, // Offline script
            WorldLocked, // World locked script
            MazeLocked, // Maze locked script
            NoTutorials, // Tutorials not started script
            StartedTutorials, // Tutorials started, but not finished script
            FinishedTutorials, // Tutorials are finished script
            FirstVisitMaze, // The first time you visit the maze
            NewUser, // First ever run of the app
            CurriculumIntro, // Intro to curriculum into
            WaitingForCurriculum, // Waiting for Curriculum
            WorldUnlockedIntro, // Intro tutorials for world unlocked
            WorldUnlockedIntro2, // Second level intro dialogue for opening world.
            WaitingForLevel3NotStarted, // Waiting for level 3 lesson and teacher mode
            WaitingForLevel3Started, // Waiting for level 3 lesson and teacher mode and the lesson has started
            AdvancedTutorialIntro, // Intro tutorial for advanced tutorial
            WorldUnlockedIntroNoSchool, // Intro tutorials for world unlocked and no teacher account
            WorldUnlockedIntroNoSchool2, // Second level intro dialogue for opening world.
            NoRocket,
            TeacherMission, // Accepted institute mission.
        }

        [Serializable]
        public class DialogueNode
        {
            public enum NodeType
            {
                Next, // Tutorial with simple back and next.
                YesNo, // Dialogue with question. Animation will play when the options are displayed 
                End, // End of tutorial stage
                Buttons, // User will press buttons
            }

            
            public string text;
            public NodeType nodeType;
            public string animName = string.Empty;
            public bool animAll;
            
            /// <summary>
            /// Indexes into nodes for the follow-up; yes/no nodes use slot 0 for positive and slot
            /// 1 for negative.
            /// </summary>
            public int[] nextIndexes;
            public int unlockValue = -1;
            public Button[] buttons;
            
            public struct Button
            {
                public string label;
                public string backgroundColour;
                public string iconName;
                public int iconWidth;
                public int iconHeight;
                public int index;
                public string callback;
                public string callbackTarget;
            }
        }
        

        public Condition condition;
        public List<DialogueNode> nodes = new List<DialogueNode>();
        
        /// <summary>
        /// Stays at -1 until Start and again after End; reading CurrentNode then throws because no
        /// node has index -1.
        /// </summary>
        private int _currentIdx = -1;

        public DialogueNode CurrentNode => nodes[_currentIdx];

        /// <summary>
        /// Always restarts at node 0, so the list must hold at least one node.
        /// </summary>
        public DialogueNode Start()
        {
            _currentIdx = 0;
            return nodes[0];
        }

        /// <summary>
        /// The button's index selects a slot in the current node's nextIndexes, not a node
        /// directly; for example index 2 follows nextIndexes[2].
        /// </summary>
        public DialogueNode CustomButtonPressed(DialogueNode.Button customButton)
        {
            _currentIdx = nodes[_currentIdx].nextIndexes[customButton.index];
            return nodes[_currentIdx];
        }
        
        /// <summary>
        /// Requires the current node to list at least one follow-up.
        /// </summary>
        public DialogueNode PositivePressed()
        {
            _currentIdx = nodes[_currentIdx].nextIndexes[0];
            return nodes[_currentIdx];
        }

        /// <summary>
        /// Requires the current node to list at least two follow-ups.
        /// </summary>
        public DialogueNode NegativePressed()
        {
            _currentIdx = nodes[_currentIdx].nextIndexes[1];
            return nodes[_currentIdx];
        }

        public void End()
        {
            _currentIdx = -1;
        }
    }

}
