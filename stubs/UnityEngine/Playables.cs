// Stand-in for the Unity engine: PlayableDirector timelines that keep their play state and time.
namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused = 0,
        Playing = 1
    }

    public struct Playable
    {
        readonly PlayableDirector m_Director;
        internal Playable(PlayableDirector director) { m_Director = director; }
        public void SetSpeed(double value) { if (m_Director != null) m_Director.m_Speed = value; }
    }

    public struct PlayableGraph
    {
        readonly PlayableDirector m_Director;
        internal PlayableGraph(PlayableDirector director) { m_Director = director; }
        public Playable GetRootPlayable(int index) => new Playable(m_Director);
    }

    public class PlayableDirector : Behaviour
    {
        internal double m_Speed = 1.0;

        public PlayState state { get; private set; } = PlayState.Paused;
        public double time { get; set; }
        public double duration { get; set; }
        public PlayableGraph playableGraph => new PlayableGraph(this);

        public void Play() => state = PlayState.Playing;
        public void Pause() => state = PlayState.Paused;
        public void Stop() { state = PlayState.Paused; time = 0; }
        /// <summary>
        /// Nothing here advances time or applies the timeline; Unity's Evaluate applies it at the
        /// current time.
        /// </summary>
        public void Evaluate() { }
        public void RebuildGraph() { }
    }
}
