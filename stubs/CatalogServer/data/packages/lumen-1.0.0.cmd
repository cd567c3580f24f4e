@echo off
rem Installateur de démonstration du serveur stand-in : Lumen Tactics 1.0.0
set "DIR=%LOCALAPPDATA%\Programs\SelnoZo\lumen"
set "KEY=HKCU\Software\Microsoft\Windows\CurrentVersion\Uninstall\SelnoZo.Lumen"
if /i not "%~1"=="/S" (echo Installation de Lumen Tactics 1.0.0 & pause)
mkdir "%DIR%" 2>nul
(echo @echo off& echo echo Lumen Tactics 1.0.0& echo timeout /t 20)>"%DIR%\lumen.cmd"
(echo @echo off& echo reg delete "%KEY%" /f& echo rd /s /q "%DIR%")>"%DIR%\uninstall.cmd"
reg add "%KEY%" /v DisplayName /d "Lumen Tactics" /f >nul
reg add "%KEY%" /v DisplayVersion /d "1.0.0" /f >nul
reg add "%KEY%" /v InstallLocation /d "%DIR%" /f >nul
reg add "%KEY%" /v UninstallString /d "\"%DIR%\uninstall.cmd\"" /f >nul
