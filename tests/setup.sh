#!/bin/bash
# Installs what the build and the tests need and starts their services (run as root).
set -e
apt-get update -qq
DEBIAN_FRONTEND=noninteractive apt-get install -y -qq \
    mono-devel libgdiplus xvfb xauth postgresql unixodbc odbc-postgresql \
    libimage-exiftool-perl python3 > /dev/null
pg_ctlcluster 15 main start || true
su postgres -c "psql -tAc \"select 1 from pg_roles where rolname='cyvaria'\"" | grep -q 1 ||
    su postgres -c "psql -c \"create user cyvaria password 'cyvaria'\""
su postgres -c "psql -tAc \"select 1 from pg_database where datname='cyvaria'\"" | grep -q 1 ||
    su postgres -c "psql -c \"create database cyvaria owner cyvaria\""
