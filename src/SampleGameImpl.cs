using UnityEngine;
using OneSDK.StarterPack;
using UnityEngine.UI;
 
public class SampleGameImpl : MonoBehaviour, IGame
{
    public Text txtTicket;

    private IGameHelper gameHelper;

    /// <summary>
    /// The helper must be found by tag in Awake, before any lobby callback can arrive. If no object
    /// carries the tag, the GetComponent call fails on a null reference.
    /// </summary>
    void Awake()
    {
        // Tìm kiếm IGameHelper thông qua tên tag
        GameObject goGameHelper = GameObject.FindGameObjectWithTag("GameMetadata");

        // Lấy class GameHelper
        gameHelper = goGameHelper.GetComponent<IGameHelper>();

        // Kích hoạt thực hiện việc kết nối đến lobby
        gameHelper.Init("1009", this);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    // Được gọi khi lobby chấp nhận kết nối với game
    public void OnInitialize(int code, string ticket, float musicVolume, float sfxVolume, int languageCode, int environment)
    {
        // Một web server cần gửi tham số code về cho game, code = 200 là success
        if (code != 200)
        {
            // Bị lỗi kết nối
            Debug.Log("<color=red>Server error code: " + code);
            // On failure the ticket is left unused and the text is not updated.
            return;
        }

        // Mọi thứ đều ổn
        txtTicket.text = "Received game ticker: " + ticket;
        Debug.Log("<color=green>Received game ticket: " + ticket);
    }

    public void OnNewTicketArrived(int code, string ticket)
    {
    }

    // Được gọi để dọn dẹp tài nguyên trước khi thoát game
    public void OnCleanup()
    {
    }

    // Được gọi khi có lỗi lập trình từ bên Lobby: track id không hợp lệ, ticket không hợp lệ
    public void OnError(int code, string message)
    {
    }
}
