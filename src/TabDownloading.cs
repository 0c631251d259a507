/*
 * Shows one DownloadingItem for each task in DownloadTaskMgr. It subscribes to the manager's add
 * and remove callbacks in Start, builds items for tasks that already exist, and then adds or
 * destroys items as the callbacks fire. Every fifth frame each item is told to refresh its
 * display. NoneTaskTip is hidden when an item is added and shown when the last item is removed.
 */
using UnityEngine;
using System.Collections.Generic;

public class TabDownloading : MonoBehaviour
{
    /// <summary>
    /// 图标
    /// </summary>
    public GameObject ItemPrefab;
    /// <summary>
    /// 图标容器
    /// </summary>
    public Transform Container;
    /// <summary>
    /// 空信息提示
    /// </summary>
    public GameObject NoneTaskTip;
    /// <summary>
    /// 所有下载任务子图标，根据任务cookie对应
    /// </summary>
    Dictionary<int,DownloadingItem> objDic = new Dictionary<int, DownloadingItem>();
    /// <summary>
    /// 帧计数，每隔5帧更新显示
    /// </summary>
    int frameCount;
    void Start()
    {
        //绑定事件
        DownloadTaskMgr.RemoveCallback += OnRemoveTask;
        // Subscribes before reading the existing tasks; AddTaskObj skips cookies it already has.
        DownloadTaskMgr.AddCallback += OnAddTask;
        //根据现有数据显示
        Dictionary<int,DownloadTask> dic = DownloadTaskMgr.dic;
        if(dic.Count > 0)
        {
            foreach(var task in dic.Values)
            {
                AddTaskObj(task);
            }
        }
    }
    void Update()
    {
        //每隔5帧更新下载任务进度
        frameCount++;
        // Refreshes on frames 5, 10, 15 and so on, to avoid updating every frame.
        if(frameCount % 5 == 0)
        {
            foreach(DownloadingItem item in objDic.Values)
            {
                item.UpdateTask();
            }
        }
    }
    /// <summary>
    /// 增加任务对应图表
    /// </summary>
    /// <param name="task">任务</param>
    void AddTaskObj(DownloadTask task)
    {
        // The cookie check makes a second add for the same task harmless.
        if(!objDic.ContainsKey(task.cookie))
        {
            NoneTaskTip.SetActive(false);
            GameObject obj = Instantiate(ItemPrefab,Container,false);
            DownloadingItem item = obj.GetComponent<DownloadingItem>();
            item.task = task;
            objDic[task.cookie] = item;
        }
    }
    /// <summary>
    /// 任务增加事件
    /// </summary>
    /// <param name="task">任务</param>
    void OnAddTask(DownloadTask task)
    {
        AddTaskObj(task);
    }
    /// <summary>
    /// 任务移除事件
    /// </summary>
    /// <param name="cookie">任务cookie</param>
    void OnRemoveTask(int cookie)
    {
        if(objDic.ContainsKey(cookie))
        {
            DownloadingItem item = objDic[cookie];
            Destroy(item.gameObject);
            objDic.Remove(cookie);
            // The tip returns only when the last item is removed.
            if(objDic.Count == 0)
            {
                NoneTaskTip.SetActive(true);
            }
        }
    }
    void OnDestroy()
    {
        //解绑事件
        DownloadTaskMgr.RemoveCallback -= OnRemoveTask;
        DownloadTaskMgr.AddCallback -= OnAddTask;
    }
}
