@echo off
rem Waits until the host %1 answers a ping, then opens a remote desktop connection to it.
:wait
ping -n 1 %1 | find "TTL=" >nul
if errorlevel 1 (
    timeout /t 5 /nobreak >nul
    goto wait
)
mstsc /v:%1
