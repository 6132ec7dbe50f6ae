/// <summary>
/// Implemented by objects that read or write their state through a PhotonStream.
/// </summary>
public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}
