/*
 * Enemy behaviour that, on Start, rolls four countdown timers and then, every frame, lowers each
 * by the frame time while raising infectionSeverity by the same amount. infectionSeverity
 * therefore equals the seconds of Update run so far.
 */
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;

namespace PlaguesOfDoom
{
    internal class CarPlague : EnemyAI
    {
        public float infectionSeverity = 0;

        public float secondsToFart = 0;
        public float secondsToFartChain = 0;
        public float secondsToPoop = 0;
        public float secondsToMegaPoop = 0;
        
        [Header("AI Debug")]
        public bool debugThoughts = true;
        

        public override void Start()
        {
            base.Start();
            // Integer arguments select Unity's int overload, so each timer starts at a whole
            // number below its upper bound, for example 0 to 11 here.
            secondsToFart = Random.Range(0, 12);
            secondsToFartChain = Random.Range(0, 30);
            secondsToPoop = Random.Range(4, 120);
            secondsToMegaPoop = Random.Range(8, 240);
        }
        

        public override void DoAIInterval()
        {
            base.DoAIInterval();
            
        }
        
        public override void Update()
        {
            base.Update();
            secondsToFart -= Time.deltaTime;
            secondsToFartChain -= Time.deltaTime;
            secondsToPoop -= Time.deltaTime;
            secondsToMegaPoop -= Time.deltaTime;

            infectionSeverity += Time.deltaTime;
        }

        private void Think(string msg)
        {
            // Nothing is built or logged while debugThoughts is off; messages carry the game time
            // to one decimal.
            if (!debugThoughts) return;
            Debug.Log($"[PoopPlague@{Time.time:F1}] {msg}");
        }

        public enum State
        {
            SearchingForPlayer
        }
    }
}
