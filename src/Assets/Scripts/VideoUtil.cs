/*
 * On Start, pauses each of thirteen assigned VideoPlayer references; it has no other behaviour.
 */
using UnityEngine;
using UnityEngine.Video;

public class Videos : MonoBehaviour
{
    public VideoPlayer videoInteract;
    public VideoPlayer videoResize;
    public VideoPlayer videoFreeze;
    public VideoPlayer videoAttach;
    public VideoPlayer videoDuplicate;
    public VideoPlayer videoRods;
    public VideoPlayer videoMotors;
    public VideoPlayer videoInput;
    public VideoPlayer videoCourses;
    public VideoPlayer videoTrash;
    public VideoPlayer videoSave;
    public VideoPlayer videoTeleport;
    public VideoPlayer videoLaser;


    void Start()
    {
        // Each of the thirteen fields must be assigned in the Inspector, since every one is called
        // here without a check.
        videoInteract.Pause();
        videoResize.Pause();
        videoFreeze.Pause();
        videoAttach.Pause();
        videoRods.Pause();
        videoDuplicate.Pause();
        videoInput.Pause();
        videoMotors.Pause();
        videoCourses.Pause();
        videoTrash.Pause();
        videoSave.Pause();
        videoTeleport.Pause();
        videoLaser.Pause();
    }
}
