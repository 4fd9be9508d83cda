/*
 * Holds the lab game's state as static data shared by all callers, and each setter stores the new
 * state before it raises its event, so handlers read the new value. Pause lets async code wait out
 * a pause, and the tutorial and input methods only raise events without changing the state.
 */
using System;
using System.Threading.Tasks;

namespace Zenroro.SchoolMetaverse.Laboratori.Timescale
{
    public class GameStateManager
    {
        /// <summary>
        /// Starts as Running before any setter is called, since Running is the enum's zero value.
        /// </summary>
        public static GameTS GameTimeScale;
    
        public static void StartGame()
        {        
            GameTimeScale = GameTS.Running;
            OnGameStart?.Invoke();
        }
    
        public static void SetPauseState()
        {
            GameTimeScale = GameTS.Paused;
            OnGamePause?.Invoke();
        }

        public static void SetRunningState()
        {
            GameTimeScale = GameTS.Running;
            OnGameResume?.Invoke();
        }
    
        public static void SetStopState()
        {
            GameTimeScale = GameTS.Stopped;
            OnGameStop?.Invoke();
        }

        public static void SetTutorialState()
        {
            GameTimeScale = GameTS.Tutorial;
            OnTutorialStart?.Invoke();
        }
        
        /// <summary>
        /// Does not check the current state, so callers such as ImageDrop test for Tutorial
        /// themselves.
        /// </summary>
        public static void UpdateTutorial()
        {
            OnTutorialIncrease?.Invoke();
        }

        public static void ActivateInput(int _stage)
        {
            OnActivatePlayerInput?.Invoke(_stage);
        }
        
        public enum GameTS
        {
            Running = 0,
            Paused = 1,
            Stopped = 2,
            Tutorial = 3
        }
    
        /// <summary>
        /// Completes at once unless the state is Paused; otherwise it yields and checks again until
        /// another caller changes the state.
        /// </summary>
        public static async Task Pause()
        {
            while (GameTimeScale == GameTS.Paused)
            {
                await Task.Yield();
            }
        }

        public static event Action OnGameStart;
        public static event Action OnGamePause;
        public static event Action OnGameResume;
        public static event Action OnGameStop;
        public static event Action OnTutorialStart;
        public static event Action OnTutorialIncrease;
        public static event Action<int> OnActivatePlayerInput;
    }
}
