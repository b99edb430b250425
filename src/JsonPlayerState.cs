/// <summary>
/// JsonPlayer の状態。Play は WAITING からのみ始まる。
/// </summary>
public enum JsonPlayerState
{
	WAITING,	//待機
	LOADING,	//読み込み中
	PLAYING,	//再生中
	COMPLETED,	//再生完了
}
