/*
 * Keeps a static registry of download tasks keyed by integer cookies and, separately, runs a queue
 * that sends UnityWebRequests one at a time. The public Add overloads build a DownloadTask and
 * hand it to the private Add, which issues the next cookie, stores the task and raises
 * AddCallback. The Update methods find the task through GetTask and do nothing for an unknown
 * cookie, and Remove raises RemoveCallback only when a task was actually removed. AddToQueue
 * enqueues a request, and CheckQueue starts the Download coroutine only while nothing is in
 * flight. When a download finishes, its callback runs and CheckQueue is called again to start the
 * next request. The registry and the queue share no state.
 */
using UnityEngine.Networking;
using System;
using System.Collections.Generic;

/// <summary>
/// 下载任务管理器
/// </summary>
public class DownloadTaskMgr
{
    //任务id自增器
    private static int CookieIncress = 0;
    //所有任务字典
    public static Dictionary<int,DownloadTask> dic = new Dictionary<int, DownloadTask>();

    /// <summary>
    /// 增加新下载任务回调
    /// </summary>
    public static Action<DownloadTask> AddCallback;
    /// <summary>
    /// 移除下载任务回调
    /// </summary>
    public static Action<int> RemoveCallback;

    /// <summary>
    /// 增加一个新任务
    /// </summary>
    /// <param name="label">任务名称</param>
    /// <param name="webRequest">任务对象</param>
    /// <returns>生成任务的cookie(任务id)</returns>
    public static int Add(string label,UnityWebRequest webRequest)
    {
        // Only the label and request are set here; the cookie is assigned by the private Add.
        DownloadTask task = new DownloadTask(){
            label = label,
            WebRequest = webRequest
        };
        return Add(task);
    }
    /// <summary>
    /// 增加一个新任务
    /// </summary>
    /// <param name="label">任务名称</param>
    /// <param name="progress">任务进度</param>
    /// <returns>生成任务的cookie(任务id)</returns>
    public static int Add(string label,float progress)
    {
        // Progress overload: the task carries no WebRequest, and its progress is pushed through
        // UpdateProgress.
        DownloadTask task = new DownloadTask(){
            label = label,
            Progress = progress
        };
        return Add(task);
    }
    /// <summary>
    /// 增加一个新任务
    /// </summary>
    /// <param name="task">任务对象</param>
    /// <returns>生成任务的cookie(任务id)</returns>
    static int Add(DownloadTask task)
    {
        // Pre-increment, so the first cookie is 1 and 0 is never issued.
        int cookie = ++CookieIncress;
        task.cookie = cookie;
        // Stored before AddCallback fires, so listeners can already find the task through GetTask.
        dic[cookie] = task;
        // The callback is optional and may hold several listeners, because TabDownloading
        // subscribes with +=.
        if(AddCallback != null)
        {
            AddCallback(task);
        }
        return cookie;
    }

    /// <summary>
    /// 更新任务名称
    /// </summary>
    /// <param name="cookie">任务cookie</param>
    /// <param name="label">新名称</param>
    public static void UpdateLabel(int cookie,string label)
    {
        // An unknown or already removed cookie makes this a silent no-op, as in UpdateRequest and
        // UpdateProgress.
        DownloadTask task = GetTask(cookie);
        if(task != null)
        {
            task.label = label;
        }
    }
    /// <summary>
    /// 更新Request对象
    /// </summary>
    /// <param name="cookie">任务cookie</param>
    /// <param name="request">新Request对象</param>
    public static void UpdateRequest(int cookie,UnityWebRequest request)
    {
        DownloadTask task = GetTask(cookie);
        if(task != null)
        {
            task.WebRequest = request;
        }
    }
    /// <summary>
    /// 更新任务进度
    /// </summary>
    /// <param name="cookie">任务cookie</param>
    /// <param name="progress">新进度</param>
    public static void UpdateProgress(int cookie,float progress)
    {
        DownloadTask task = GetTask(cookie);
        if(task != null)
        {
            task.Progress = progress;
        }
    }

    /// <summary>
    /// 删除任务
    /// </summary>
    /// <param name="cookie">任务cookie</param>
    public static void Remove(int cookie)
    {
        // Removing the same cookie twice does nothing the second time and raises no second
        // callback.
        if(dic.ContainsKey(cookie))
        {
            dic.Remove(cookie);
            if(RemoveCallback != null)
            {
                RemoveCallback(cookie);
            }
        }
    }

    /// <summary>
    /// 根据cookie获取对应的任务对象
    /// </summary>
    /// <param name="cookie">任务cookie</param>
    /// <returns>任务对象或null</returns>
    public static DownloadTask GetTask(int cookie)
    {
        // Returns null rather than throwing for unknown cookies, which the Update methods rely on.
        if(dic.ContainsKey(cookie))
        {
            return dic[cookie];
        }
        return null;
    }

    #region 下载队列

    /// <summary>
    /// Pairs a queued request with the callback that receives it when it finishes.
    /// </summary>
    public struct DownloadQueueData
    {
        public UnityWebRequest request;
        public Action<UnityWebRequest,bool> callback;
    }

    static Queue<DownloadQueueData> DownloadQueue = new Queue<DownloadQueueData>();

    /// <summary>
    /// True while one queued request is in flight; it is the only gate that keeps queued downloads
    /// sequential.
    /// </summary>
    private static bool _downloading = false;

    /// <summary>
    /// 加入下载队列,如果第一个的任务不需要下载，则直接进行下载。否则需要等待队列任务下载结束。
    /// </summary>
    /// <param name="request">下载任务</param>
    /// <param name="completeCallback">在一次任务完成或出错后，回调队列的下一个任务</param>
    public static void AddToQueue(UnityWebRequest request,Action<UnityWebRequest,bool> completeCallback)
    {
        DownloadQueue.Enqueue(new DownloadQueueData(){
            request = request,
            callback = completeCallback
        });
        // Starts at once if idle; otherwise the request waits until the running one finishes.
        CheckQueue();
    }

    /// <summary>
    /// 检查队列,如果队列有东西且没有在下载任务中，开始下载。否则为空
    /// </summary>
    private static void CheckQueue()
    {
        if(!_downloading && DownloadQueue.Count > 0)
        {
            // The coroutine is hosted on FrameWork.Instace because this manager is not a
            // MonoBehaviour and cannot start coroutines itself.
            FrameWork.Instace.StartCoroutine(Download(DownloadQueue.Dequeue()));
        }
    }

    /// <summary>
    /// 下载数据
    /// </summary>
    /// <param name="data">下载队列数据项</param>
    private static System.Collections.IEnumerator Download(DownloadQueueData data)
    {
        _downloading = true;
        // Suspends until the request completes or fails.
        yield return data.request.SendWebRequest();
        // Cleared before the callback. If the callback calls AddToQueue, that request starts
        // immediately, and StartCoroutine runs it up to its first yield, setting the flag again.
        // The CheckQueue below then does nothing.
        _downloading = false;
        // The callback runs on failure too; the bool from HttpUtil.IsRequestSuccess tells which
        // case occurred.
        data.callback(data.request,HttpUtil.IsRequestSuccess(data.request));
        // Chains to the next queued request, if any.
        CheckQueue();
    }

    #endregion

}
