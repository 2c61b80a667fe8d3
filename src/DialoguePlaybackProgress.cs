/// <summary>
/// Stage of a DialoguePlaybackInstance: pre-padding, the clip itself, post-padding, then finished;
/// paused while an interruption holds it.
/// </summary>
public enum DialoguePlaybackProgress { prePadding, playingSample, paused, postPadding, finished }
