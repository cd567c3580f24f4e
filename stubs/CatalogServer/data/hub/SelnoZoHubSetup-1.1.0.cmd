@echo off
rem Installateur de démonstration du serveur stand-in : SelnoZo Hub 1.1.0
echo Installation du Hub 1.1.0 (demonstration)
pause
