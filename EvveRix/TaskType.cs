namespace EvveRix
{
    // What WaveFrames is to synthesize: a command wave or the power-up wave.
    public enum TaskType
    {
        /// <summary>
        /// Command wave, ending in 7 idle '1' symbols.
        /// </summary>
        TASK_SEND,
        /// <summary>
        /// Power-up wave: makeCommandWaveBuffer appends 37 idle '1' symbols instead of 7.
        /// </summary>
        TASK_POWERUP
    }
}
